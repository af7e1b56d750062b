/*
 * MVC exception filter that turns controller-action exceptions into a JSON failure response. It
 * maps the exception type to a status code and marks the unit of work failed. It then logs the
 * exception and, in the background, may send an HTML alert mail. Mails are deduplicated per level,
 * path and exception type through a static map shared by all filter instances.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using BribeVik.Framework.Application.Contracts.Base;
using BribeVik.Framework.Authorization;
using BribeVik.Framework.Authorization.Jwt;
using BribeVik.Framework.Config;
using BribeVik.Framework.Core.Mvc.Extensions;
using BribeVik.Framework.Core.Uow;
using BribeVik.Framework.Dependency;
using BribeVik.Framework.Json;
using BribeVik.Framework.Net.Mail;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Core.Mvc.Filters;

/// <summary>
/// EBizException异常类型来自 Query、Command、消息处理程序实现，且不会写入数据日志，因此需进行处理；
/// EAuthException异常类型权限认证的异常，直接返回失败；
/// 其他异常类型，直接返回失败；
/// </summary>
public class EExceptionFilter : IExceptionFilter, ITransientDependency
{
    // 异常邮件发件器（发送在 Task.Run 中进行，与 HTTP 线程解耦）。
    private readonly IEmailSender _emailSender = Instance<IEmailSender>.Value;
    // 时间窗去重：5 秒内相同的 (级别 + path + 异常类型) 不重发
    private static readonly ConcurrentDictionary<string, DateTime> LastSent = new ConcurrentDictionary<string, DateTime>();

    public void OnException(ExceptionContext context)
    {
        // Descriptors that are not controller actions, and exceptions an earlier filter already
        // handled, are left untouched.
        if (!context.ActionDescriptor.IsControllerAction() || context.ExceptionHandled)
        {
            return;
        }

        var statusCode = GetStatusCode(context);
        context.HttpContext.Response.StatusCode = statusCode;

        // Only EAuthException and EBizException messages reach the client; any other exception
        // gets the generic busy/error text.
        context.Result = new JsonResult(new EBaseResponseType()
        {
            IsSuccess = false,
            ReturnCode = statusCode.ToString(),
            ReturnMsg = context.Exception is EAuthException or EBizException ? context.Exception.Message : "系统繁忙/系统异常，请稍后重试或联系管理员",
        });

        // 标记工作单元失败，防止后续动作提交已变更的数据
        EUnitOfWorkFailureMarker.MarkFailed(context.HttpContext);
        // Logging and mail run only after the result is set, so the mail's response text is the
        // JSON built above.
        WriteLog(context);
        SendMail(context);
        // Marking the exception handled makes MVC execute the JSON result instead of rethrowing.
        context.ExceptionHandled = true;
    }

    // 通过 Microsoft ILogger 写日志。
    private static void WriteLog(ExceptionContext context)
    {
        try
        {
            // The logger is resolved from request services, and a missing factory silently skips
            // logging.
            var loggerFactory = context.HttpContext.RequestServices.GetService<ILoggerFactory>();
            var logger = loggerFactory?.CreateLogger("BribeVik.Framework.EExceptionFilter");
            if (logger == null)
            {
                return;
            }

            var path = context.HttpContext.Request.Path.ToString();
            var ex = context.Exception;
            // Auth and business exceptions log as warnings, and all others log as errors.
            if (ex is EAuthException or EBizException)
            {
                logger.LogWarning(ex, "业务异常 {Path}", path);
            }
            else
            {
                logger.LogError(ex, "未处理异常 {Path}", path);
            }
        }
        catch
        {
            // 日志写入失败不影响主流程
        }
    }

    private void SendMail(ExceptionContext context)
    {
        // The raw token is read from the header named by configuration, and a missing header
        // yields an empty string.
        string authName = EAppSetting.Authorization_AuthName;
        string authToken = context.HttpContext.Request.Headers.ContainsKey(authName) ? context.HttpContext.Request.Headers[authName].ToString() : string.Empty;
        // The token is decrypted only when present. The mail shows "***" for the raw token and the
        // decrypted value's ToString.
        var authTokenDecrypt = !string.IsNullOrEmpty(authToken) ? JwtHelper.DecryptToken<ETokenInfo>(authToken) : string.Empty;
        // The request body is read, truncated and masked here on the request thread, before the
        // background task starts.
        var requestStr = MaskSensitive(ReadRequestBody(context.HttpContext));
        var responseStr = (context.Result as JsonResult)?.Value?.ToJsonString(false) ?? string.Empty;
        var exType = context.Exception.GetType().FullName;
        var exMsg = context.Exception.Message;
        var stack = context.Exception.StackTrace ?? "";
        var path = context.HttpContext.Request.Path.ToString();
        // Every string the mail needs is computed before Task.Run. The task itself only checks
        // settings, deduplicates and sends.
        Task.Run(() =>
        {
            try
            {
                if (!EAppSetting.Exception_IsMail)
                {
                    return;
                }

                var level = context.Exception is EAuthException or EBizException ? "Warning" : "Error";
                var levels = EAppSetting.Exception_MailLevels;
                // An empty level list sends every level. Otherwise the check is a substring test,
                // e.g. "Warning,Error" contains "Error".
                if (!string.IsNullOrEmpty(levels) && !levels.Contains(level))
                {
                    return; // 未配置需发送的级别：不发
                }

                var dedupeKey = $"{level}|{path}|{exType}";
                var now = DateTime.UtcNow;
                // GetOrAdd seeds MinValue, so the first occurrence always passes. Example: sent at
                // 10:00:00, a repeat at 10:00:03 is skipped, and one at 10:00:06 is sent.
                if (now - LastSent.GetOrAdd(dedupeKey, DateTime.MinValue) < TimeSpan.FromSeconds(5))
                {
                    return; // 时间窗内相同异常：不重发（每 (级别+路径+异常类型) 最多每 5 秒发一次）
                }

                // The timestamp is stored only when a mail is actually about to be sent.
                LastSent[dedupeKey] = now;

                var envInfo = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "";
                var appCode = EAppSetting.AppInfo_AppCode;
                var appName = EAppSetting.AppInfo_AppName;
                var to = EAppSetting.Exception_MailTo;
                var subject = $"[异常日志] 应用编码：{appCode} 应用名称：{appName} 环境：{envInfo} 级别：{level}";
                var body = $"请求接口：{WebUtility.HtmlEncode(path)}<br />\r\n认证信息：<br />键名：{WebUtility.HtmlEncode(authName)}<br /> 密文：{(string.IsNullOrEmpty(authToken) ? string.Empty : "***")}<br /> 明文：{WebUtility.HtmlEncode(authTokenDecrypt?.ToString())}<br />\r\n请求报文：<br />{WebUtility.HtmlEncode(requestStr)}<br />\r\n响应报文：<br />{WebUtility.HtmlEncode(responseStr)}<br />\r\n异常类型：<br />{WebUtility.HtmlEncode(exType)}<br />\r\n异常信息：<br />{WebUtility.HtmlEncode(exMsg)}<br />\r\n堆栈信息：<br />{WebUtility.HtmlEncode(stack)}";

                _emailSender.Send(to, subject, body, true);
            }
            catch (Exception)
            {
                //捕获异常防止不影响当前流程
            }
        });
    }

    // 脱敏：对 JSON 中典型敏感字段的值打码（password/pwd/token/secret/idcard）
    private static string MaskSensitive(string body)
    {
        if (string.IsNullOrEmpty(body))
        {
            return body;
        }
        // Only quoted string values are masked, and $1 keeps the key's original casing. Example:
        // "Password": "abc" becomes "Password":"***", while "pwd":123 stays unchanged.
        return Regex.Replace(body,
            "(?i)\"(password|pwd|token|secret|idcard)\"\\s*:\\s*\"[^\"]*\"",
            "\"$1\":\"***\"");
    }

    private static int GetStatusCode(ExceptionContext context)
    {
        // EBizException maps to 201, EAuthException to 401, and anything else to 500.
        return context.Exception switch
        {
            EAuthException _ => StatusCodes.Status401Unauthorized,
            EBizException _ => StatusCodes.Status201Created,
            _ => StatusCodes.Status500InternalServerError,
        };
    }

    /// <summary>
    /// 读取请求体（仅限小体、可 Seek 的请求）；否则返回空。最多截断至 8KB（抓现场始终截断）。
    /// 仅为日志/告警脱敏；请勿把下游 Body 流替换成已读取的内存，以免影响模型绑定。
    /// </summary>
    private static string ReadRequestBody(HttpContext httpContext)
    {
        var request = httpContext.Request;
        // Both a null ContentLength (unknown length) and a zero length give an empty string.
        if (request.ContentLength is null or 0)
        {
            return string.Empty;
        }

        // A null ContentType makes this comparison false, so such requests are still read.
        if (request.ContentType?.Contains("application/json", StringComparison.OrdinalIgnoreCase) == false)
        {
            return string.Empty;
        }

        // A non-seekable body cannot be rewound after model binding, so it is not read.
        if (!request.Body.CanSeek)
        {
            return string.Empty;
        }

        try
        {
            // Model binding has already consumed the stream, so reading starts again from position
            // 0.
            request.Body.Seek(0, SeekOrigin.Begin);
            using var reader = new StreamReader(request.Body, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: false, bufferSize: 4096, leaveOpen: true);
            var body = reader.ReadToEndAsync().GetAwaiter().GetResult();
            // The limit counts characters, not bytes. Example: a 10000-character body keeps its
            // first 8192 characters followed by "...(truncated)".
            return body.Length > 8192 ? body.Substring(0, 8192) + "...(truncated)" : body;
        }
        catch
        {
            return "(读取请求体失败)";
        }
        finally
        {
            // The position is reset even after a failure, so later readers of the body also start
            // at 0.
            request.Body.Seek(0, SeekOrigin.Begin);
        }
    }
}
