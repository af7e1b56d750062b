/*
 * Convention that binds every parameter that has no explicit source from the request body. It
 * applies only to controllers whose type resolves to the pub route template.
 */
using System;
using BribeVik.Framework.Application.Services;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// Pub（匿名）端点参数绑定约定。<br/>
/// 对路由模板解析为 <c>pub/[controller]/[action]</c> 的控制器，
/// 所有未显式指定绑定来源的参数均按请求体绑定。
/// <para/>
/// 显式标注了 FromQuery/FromForm/FromRoute 等特性的参数不受影响。
/// </summary>
public sealed class EPubBodyBindingConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        ArgumentNullException.ThrowIfNull(application);

        foreach (var controller in application.Controllers)
        {
            // The template is recomputed from the type through EServiceRouteResolver, not read
            // from the selectors. A controller with its own route attribute therefore still
            // qualifies when its type resolves to pub.
            if (!string.Equals(EServiceRouteResolver.Resolve(controller.ControllerType), "pub/[controller]/[action]", StringComparison.Ordinal))
            {
                continue;
            }

            foreach (var action in controller.Actions)
            {
                foreach (var parameter in action.Parameters)
                {
                    // No type is exempt here: simple types such as int or string that have no
                    // source are also bound from the body.
                    if (parameter.BindingInfo?.BindingSource is not null)
                    {
                        continue;
                    }

                    (parameter.BindingInfo ??= new BindingInfo()).BindingSource = BindingSource.Body;
                }
            }
        }
    }
}
