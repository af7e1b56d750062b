/*
 * Action filter that decides for each action call whether token validation runs. The decision
 * depends on the global anonymous setting and on attributes found on the controller class and on
 * the action method. OnActionExecuted does nothing.
 */
using System.Linq;
using System.Reflection;
using BribeVik.Framework.Authorization;
using BribeVik.Framework.Authorization.Jwt;
using BribeVik.Framework.Config;
using BribeVik.Framework.Core.Mvc.Extensions;
using Microsoft.AspNetCore.Mvc.Filters;

namespace BribeVik.Framework.Core.Mvc.Filters;

/// <summary>
/// 授权过滤器
/// </summary>
public class EAuthorizationFilter : IActionFilter
{
    public void OnActionExecuted(ActionExecutedContext context)
    {
    }

    public void OnActionExecuting(ActionExecutingContext context)
    {
        #region 授权验证

        //全局允许匿名时，仅对标注了 EAuthorizeAttribute 特性的控制器或操作进行验证。
        //否则除标注了 EAllowAnonymousAttribute 特性的控制器或操作外，均进行验证。

        var controllerType = context.Controller.GetType();
        var actionMethod = context.ActionDescriptor.GetMethodInfo();

        // When anonymous access is the global default, validation is opt-in through
        // EAuthorizeAttribute; otherwise it is opt-out through EAllowAnonymousAttribute.
        if (EAppSetting.Authorization.AllowAnonymous)
        {
            // Controller attributes are read with inherit set to true, so an attribute on a base
            // controller class also counts.
            var requireControllerAuthorize = controllerType.GetCustomAttributes(true).OfType<EAuthorizeAttribute>();
            var requireActionAuthorize = actionMethod.GetCustomAttributes<EAuthorizeAttribute>();

            if (requireControllerAuthorize.Any() || requireActionAuthorize.Any())
            {
                // Validation is handed to JwtHelper.ValidateToken. This filter sets no result on
                // the context, so any rejection has to come from that call.
                JwtHelper.ValidateToken<ETokenInfo>(null);
            }
        }
        else
        {
            var requireControllerAllowAnonymous = controllerType.GetCustomAttributes(true).OfType<EAllowAnonymousAttribute>();
            var requireActionAllowAnonymous = actionMethod.GetCustomAttributes<EAllowAnonymousAttribute>();

            //允许匿名方法，直接跳过验证
            if (requireControllerAllowAnonymous.Any() || requireActionAllowAnonymous.Any())
            {
                return;
            }
            JwtHelper.ValidateToken<ETokenInfo>(null);
        }

        #endregion
    }
}
