/*
 * Model convention that makes complex parameters of application-service controllers bind from the
 * JSON request body. Apply walks every controller, action and parameter, and IsSimple decides
 * which types keep the default binding.
 */
using System;
using System.Reflection;
using System.Threading;
using BribeVik.Framework.Application.Services;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// Api 端点参数绑定约定。<br/>
/// 约定：任何未显式指定绑定来源（如 <c>[FromQuery]</c> 等）的复杂类型参数按 JSON 请求体绑定；<br/>
/// 简单类型与 <see cref="CancellationToken"/> 保持框架原有绑定语义。
/// <para/>
/// 仅作用于实现 IAppService 且未实现 IPubService 的控制器；其它控制器不受影响。
/// </summary>
public sealed class EApiBodyBindingConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        ArgumentNullException.ThrowIfNull(application);

        foreach (var controller in application.Controllers)
        {
            var controllerType = controller.ControllerType;
            // Only types that implement IAppService qualify. A type that also implements
            // IPubService is left to the Pub convention, which binds all unmarked parameters from
            // the body.
            if (!typeof(IAppService).IsAssignableFrom(controllerType) || typeof(IPubService).IsAssignableFrom(controllerType))
            {
                continue;
            }

            foreach (var action in controller.Actions)
            {
                foreach (var parameter in action.Parameters)
                {
                    // An explicit source such as FromQuery wins; otherwise CancellationToken and
                    // simple types are skipped. For example, an int id keeps default binding,
                    // while a complex input DTO gets BindingSource.Body, with BindingInfo created
                    // first when it is null.
                    if (parameter.BindingInfo?.BindingSource is not null
                        || parameter.ParameterType == typeof(CancellationToken)
                        || IsSimple(parameter.ParameterType))
                    {
                        continue;
                    }

                    (parameter.BindingInfo ??= new BindingInfo()).BindingSource = BindingSource.Body;
                }
            }
        }
    }

    /// <summary>判断类型是否为标量/枚举/字符串等简单类型（Guid、DateTime、DateTimeOffset、TimeSpan 亦视为简单类型）</summary>
    private static bool IsSimple(Type type)
    {
        // Nullable<T> is unwrapped, so int? and Guid? count as simple just like int and Guid.
        var underlying = Nullable.GetUnderlyingType(type) ?? type;
        return underlying.IsPrimitive
            || underlying.IsEnum
            || underlying == typeof(string)
            || underlying == typeof(decimal)
            || underlying == typeof(DateTime)
            || underlying == typeof(DateTimeOffset)
            || underlying == typeof(TimeSpan)
            || underlying == typeof(Guid);
    }
}
