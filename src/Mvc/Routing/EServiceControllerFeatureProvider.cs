/*
 * Extends MVC controller discovery so app service classes are routed like controllers without
 * deriving from a controller base or carrying a controller suffix.
 */
using System.Reflection;
using BribeVik.Framework.Application.Services;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// 控制器发现：除 MVC 控制器外，公开、非抽象、非泛型的 <see cref="IAppService"/> 实现类也作为控制器
/// </summary>
public sealed class EServiceControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo typeInfo)
    {
        // Either test suffices. An IAppService class qualifies only if public, concrete and
        // closed; a nested public class has IsPublic false and is left out.
        return base.IsController(typeInfo)
               || (typeof(IAppService).IsAssignableFrom(typeInfo)
                   && typeInfo.IsClass
                   && typeInfo.IsPublic
                   && !typeInfo.IsAbstract
                   && !typeInfo.ContainsGenericParameters);
    }
}
