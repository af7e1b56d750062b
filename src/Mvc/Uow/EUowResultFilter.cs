/*
 * Result filter that flags the request as failed when the action returns an object result whose
 * value is an EBaseResponseType with IsSuccess false. This keeps the unit of work from being
 * committed.
 */
using BribeVik.Framework.Application.Contracts.Base;
using BribeVik.Framework.Core.Uow;
using BribeVik.Framework.Dependency;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace BribeVik.Framework.Core.Mvc.Uow;

/// <summary>
/// 结果过滤器将业务失败响应转为工作单元失败标记，<br/>
/// 由工作单元在请求结束时读取标记决定是否提交。
/// </summary>
public class EUowResultFilter : IResultFilter, ITransientDependency
{
    public void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is ObjectResult { Value: EBaseResponseType { IsSuccess: false } })
        {
            EUnitOfWorkFailureMarker.MarkFailed(context.HttpContext);
        }
    }

    public void OnResultExecuted(ResultExecutedContext context)
    {
    }
}
