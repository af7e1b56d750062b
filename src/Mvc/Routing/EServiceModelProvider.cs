/*
 * Application model provider that runs the service conventions in a fixed order during
 * OnProvidersExecuting and does nothing afterwards. The order matters. Routing runs first and sets
 * the controller names and templates that precedence then compares. Removal happens before the
 * binding and grouping conventions, so removed controllers are never processed by them.
 */
using System;
using BribeVik.Framework.Application.Services;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// 将服务层控制器约定组织到一个 <see cref="IApplicationModelProvider"/> 中，Order=-950。<br/>
/// 依次执行：路由约定、自动生成控制器对手写控制器的让步、Pub 参数绑定、Api 参数绑定、文档分组。
/// </summary>
public sealed class EServiceModelProvider : IApplicationModelProvider
{
    private readonly EServiceControllerPrecedenceConvention _precedenceConvention;

    /// <summary>应用模型运行顺序</summary>
    public int Order => -950;

    /// <summary>预先构建约定</summary>
    private static readonly EServiceRouteConvention RouteConvention = new();
    /// <summary>
    /// The stateless conventions are shared static instances. Only the precedence convention is
    /// created per provider, because it holds the logger.
    /// </summary>
    private static readonly EPubBodyBindingConvention PubBindingConvention = new();
    private static readonly EApiBodyBindingConvention ApiBindingConvention = new();
    private static readonly EServiceDocumentConvention DocumentConvention = new();

    /// <summary>构造函数（无日志）</summary>
    public EServiceModelProvider() : this(null)
    {
    }

    /// <summary>
    /// 构造函数（注入日志组件）。<br/>
    /// 自动生成控制器因地址前缀与手写控制器重叠而退让时，通过日志记录警告。
    /// </summary>
    /// <param name="logger">日志记录器（可为空，为空时不记录警告）</param>
    public EServiceModelProvider(ILogger<EServiceModelProvider> logger)
    {
        _precedenceConvention = new EServiceControllerPrecedenceConvention(logger);
    }

    /// <summary>应用服务层约定</summary>
    /// <param name="context">应用程序模型提供程序上下文</param>
    public void OnProvidersExecuting(ApplicationModelProviderContext context)
    {
        // With Order -950 this runs after the default MVC provider (Order -1000) has built
        // controllers, actions and selectors, so context.Result is already populated.
        ArgumentNullException.ThrowIfNull(context);

        // 路由名称/模板
        RouteConvention.Apply(context.Result);

        // 自动生成的控制器与手写控制器的让步：地址前缀重叠时整体退让自动生成控制器
        _precedenceConvention.Apply(context.Result);

        // Pub 端点参数绑定
        PubBindingConvention.Apply(context.Result);

        // Api 端点参数绑定
        ApiBindingConvention.Apply(context.Result);

        // 文档分组
        DocumentConvention.Apply(context.Result);
    }

    /// <summary>结束后</summary>
    /// <param name="context">应用程序模型提供程序上下文</param>
    public void OnProvidersExecuted(ApplicationModelProviderContext context)
    {
    }
}
