/*
 * Adds UnitOfWorkMiddleware to the pipeline, optionally adjusting its options first.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace BribeVik.Framework.Core.Uow;

/// <summary>
/// 工作单元中间件扩展包
/// </summary>
public static class EUnitOfWorkMiddlewareExtensions
{
    /// <summary>
    /// 添加工作单元中间件
    /// </summary>
    /// <param name="app">应用程序构建器</param>
    /// <param name="optionsAction">中间件配置委托</param>
    public static IApplicationBuilder UseUnitOfWork(this IApplicationBuilder app, Action<UnitOfWorkMiddlewareOptions> optionsAction = null)
    {
        var options = app.ApplicationServices.GetRequiredService<IOptions<UnitOfWorkMiddlewareOptions>>().Value;
        // The delegate edits the instance cached by IOptions, which the middleware later resolves
        // from the same root provider, so the changes take effect there. GetRequiredService throws
        // if no IOptions registration exists.
        optionsAction?.Invoke(options);
        return app.UseMiddleware<UnitOfWorkMiddleware>();
    }
}
