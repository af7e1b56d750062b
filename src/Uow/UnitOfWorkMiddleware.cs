/*
 * Middleware that wraps each selected request in a unit of work. The unit of work begins before
 * the rest of the pipeline runs and is completed afterwards only on success. Failure is read from
 * EUnitOfWorkFailureMarker, which EUowResultFilter sets for example, or from a response status
 * code of 400 or more.
 */
using System.Threading.Tasks;
using BribeVik.Framework.Dependency;
using BribeVik.Framework.Domain.Uow;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace BribeVik.Framework.Core.Uow;

/// <summary>
/// 工作单元中间件。仅作用于 ASP.NET Core 的请求管道。<br/>
/// 请求被 <see cref="EUnitOfWorkFailureMarker"/> 标记失败或响应状态码不小于 400 时不提交；
/// 否则正常提交。调用方可在执行链其它位置调用 <see cref="EUnitOfWorkFailureMarker.MarkFailed(HttpContext)"/> 主动标记。
/// </summary>
public class UnitOfWorkMiddleware
{
    private readonly RequestDelegate _next;
    private readonly UnitOfWorkMiddlewareOptions _options;
    private readonly IUnitOfWorkManager _unitOfWorkManager = Instance<IUnitOfWorkManager>.Value;

    /// <summary>构造函数</summary>
    public UnitOfWorkMiddleware(RequestDelegate next, IOptions<UnitOfWorkMiddlewareOptions> options)
    {
        _next = next;
        _options = options.Value;
    }

    /// <summary>中间件管道调用方法</summary>
    public async Task Invoke(HttpContext httpContext)
    {
        // Requests rejected by Filter run without any unit of work.
        if (!_options.Filter.Invoke(httpContext))
        {
            await _next.Invoke(httpContext);
            return;
        }

        using var uow = _unitOfWorkManager.Begin(_options.OptionsFactory.Invoke(httpContext));

        await _next.Invoke(httpContext);

        // On failure CompleteAsync is skipped and the unit of work is only disposed. An exception
        // thrown further down the pipeline also skips completion.
        if (EUnitOfWorkFailureMarker.IsFailed(httpContext) || httpContext.Response.StatusCode >= StatusCodes.Status400BadRequest)
        {
            return;
        }

        // 显式传入请求取消令牌，保证客户端断开时可取消持久化。
        await uow.CompleteAsync(httpContext.RequestAborted);
    }
}
