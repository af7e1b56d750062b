/*
 * Convention that gives every controller without an attribute route a name and a template from the
 * service resolvers. A controller counts as explicitly routed if its own selectors or any action
 * selector carry a template, so a single routed action leaves the whole controller untouched.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// 服务层路由约定：对未在控制器级或操作级配置路由模板的控制器，
/// 重设控制器名称并按 <see cref="EServiceRouteResolver"/> 自动生成路由。<br/>
/// 已显式配置路由的控制器不受影响
/// </summary>
public sealed class EServiceRouteConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        ArgumentNullException.ThrowIfNull(application);

        foreach (var controller in application.Controllers)
        {
            // 已显式配置路由的控制器保持不变
            if (HasExplicitRoute(controller))
            {
                continue;
            }
            // 控制器名称也被重置，以便链接生成使用的控制器名称与生成的路由一致
            controller.ControllerName = EServiceControllerNameResolver.Resolve(controller.ControllerType);

            // 为缺少路由属性的控制器应用路由模板
            var template = EServiceRouteResolver.Resolve(controller.ControllerType);
            // One AttributeRouteModel instance is shared by all controller selectors. Example:
            // BlogAppService, which is not a task or pub entry, gets ControllerName Blog and the
            // template api/[controller]/[action], giving api/Blog/Create for an action named
            // Create.
            var route = new AttributeRouteModel(new RouteAttribute(template));
            // A controller with no selectors gets an empty one, so the route has a place to
            // attach.
            if (controller.Selectors.Count == 0)
            {
                controller.Selectors.Add(new SelectorModel());
            }
            foreach (var selector in controller.Selectors)
            {
                selector.AttributeRouteModel = route;
            }
        }
    }

    /// <summary>
    /// 判断控制器是否已显式配置路由：
    /// 控制器级选择器或任何操作级选择器带有路由模板
    /// </summary>
    /// <param name="controller">控制器模型</param>
    private static bool HasExplicitRoute(ControllerModel controller)
    {
        foreach (var selector in controller.Selectors)
        {
            if (HasTemplate(selector))
            {
                return true;
            }
        }

        foreach (var action in controller.Actions)
        {
            foreach (var selector in action.Selectors)
            {
                if (HasTemplate(selector))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>选择器是否带有路由模板（`Template == null` 意味着没有路由属性）</summary>
    /// <param name="selector">选择器模型</param>
    private static bool HasTemplate(SelectorModel selector)
    {
        // An empty-string template counts as explicit, since only null is treated as missing.
        return selector.AttributeRouteModel?.Template is not null;
    }
}
