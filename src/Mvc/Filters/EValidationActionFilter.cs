/*
 * Async action filter that validates every EBaseRequestType argument before the action runs, when
 * validation is enabled. The first argument with errors short-circuits the action with a 400 JSON
 * response and marks the unit of work failed.
 */
using BribeVik.Framework.Application.Contracts.Base;
using BribeVik.Framework.Config;
using BribeVik.Framework.Core.Uow;
using BribeVik.Framework.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace BribeVik.Framework.Core.Mvc.Filters;

/// <summary>
/// MVC 入参校验过滤器：在 Action 执行前扫描入参中继承自 <see cref="EBaseRequestType"/> 的对象，
/// 调用 <see cref="ERequestValidation.ValidateAsync"/> 走自动+手动规则；
/// 任一字段校验失败则短路返回 400，避免业务机进入数据库。
///
/// 是否启用由 EAppSetting.Validation.Enable 控制。
/// </summary>
public class EValidationActionFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (EAppSetting.Validation.Enable)
        {
            // The action route value is passed along, so the validation rules can vary by action.
            var actionName = context.ActionDescriptor.RouteValues["action"];
            foreach (var arg in context.ActionArguments.Values)
            {
                // Arguments that are not requests, and validations returning null or an empty
                // list, are skipped.
                if (arg is not EBaseRequestType
                    || await ERequestValidation.ValidateAsync(arg, actionName) is not { Count: > 0 } errors)
                {
                    continue;
                }

                // Stopping at the first failing argument means any later arguments are never
                // validated.
                ShortCircuit(context, errors);
                return;
            }
        }

        // The action runs only when validation is disabled or every request argument has passed.
        await next();
    }

    // 自定义响应写入口：返回 JSON 400 响应体并 MarkFailed（使工作单元中间件跳过提交）。
    private static void ShortCircuit(ActionExecutingContext context, List<EValidationError> errors)
    {
        // Marking the unit of work failed keeps it from committing for this request.
        EUnitOfWorkFailureMarker.MarkFailed(context.HttpContext);
        context.HttpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
        context.Result = new JsonResult(new EValidationResponseType
        {
            IsSuccess = false,
            ReturnCode = "400",
            ReturnMsg = "请求参数校验失败：" + string.Join("；", errors.Select(e => e.Message)),
            Errors = errors,
        })
        {
            // Setting the status on the JsonResult too ensures the 400 is written when the result
            // executes.
            StatusCode = StatusCodes.Status400BadRequest,
        };
    }
}
