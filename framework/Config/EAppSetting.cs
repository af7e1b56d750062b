/*
 * Exposes configuration values as static properties, each read again through
 * Instance<IConfiguration>.Value on every access, with nothing cached in this class. Boolean and
 * integer settings use GetValue, so a missing key reads as false or 0. String settings come back
 * null when the key is missing. The nested Authorization and Validation classes and the flat
 * underscore-named properties read from the same configuration, so either form can be used by
 * callers.
 */
using BribeVik.Framework.Dependency;
using Microsoft.Extensions.Configuration;

namespace BribeVik.Framework.Config;

/// <summary>
/// 应用配置：每次读取都取自宿主的 <see cref="IConfiguration"/>
/// </summary>
public static class EAppSetting
{
    /// <summary>
    /// Looked up on each use rather than stored, so every setting reflects whichever configuration
    /// instance is current at the moment of the read.
    /// </summary>
    private static IConfiguration Configuration => Instance<IConfiguration>.Value;

    /// <summary>授权配置</summary>
    public static class Authorization
    {
        /// <summary>全局允许匿名（Authorization:AllowAnonymous）</summary>
        public static bool AllowAnonymous => Configuration.GetValue<bool>("Authorization:AllowAnonymous");
    }

    /// <summary>入参校验配置</summary>
    public static class Validation
    {
        /// <summary>是否启用入参校验（Validation:Enable）</summary>
        public static bool Enable => Configuration.GetValue<bool>("Validation:Enable");
    }

    /// <summary>令牌所在的请求头名称（Authorization:AuthName）</summary>
    public static string Authorization_AuthName => Configuration["Authorization:AuthName"];

    /// <summary>令牌签名密钥（Authorization:SecretKey）</summary>
    public static string Authorization_SecretKey => Configuration["Authorization:SecretKey"];

    /// <summary>是否发送异常邮件（Exception:IsMail）</summary>
    public static bool Exception_IsMail => Configuration.GetValue<bool>("Exception:IsMail");

    /// <summary>发送邮件的异常级别，如 "Warning,Error"；为空时全部发送（Exception:MailLevels）</summary>
    public static string Exception_MailLevels => Configuration["Exception:MailLevels"];

    /// <summary>异常邮件收件人（Exception:MailTo）</summary>
    public static string Exception_MailTo => Configuration["Exception:MailTo"];

    /// <summary>应用编码（AppInfo:AppCode）</summary>
    public static string AppInfo_AppCode => Configuration["AppInfo:AppCode"];

    /// <summary>应用名称（AppInfo:AppName）</summary>
    public static string AppInfo_AppName => Configuration["AppInfo:AppName"];

    /// <summary>SMTP 服务器（Mail:Host）</summary>
    public static string Mail_Host => Configuration["Mail:Host"];

    /// <summary>SMTP 端口（Mail:Port）</summary>
    public static int Mail_Port => Configuration.GetValue<int>("Mail:Port");

    /// <summary>发件人（Mail:From）</summary>
    public static string Mail_From => Configuration["Mail:From"];
}
