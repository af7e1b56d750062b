/*
 * Convention that fills the Swagger group name of visible controllers that have none. The group is
 * the first route segment when it is api, pub or task, searched on the controller selectors and
 * then on the action selectors. If neither has one, the first segment of the type's resolved
 * service template is used.
 */
using System;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// 文档分组约定：对未设置文档分组且未被隐藏的控制器，
/// 以路由模板的第一段（"api"、"pub"、"task"）作为文档分组，
/// 以避免Swagger文档中的所有模块聚集到一个组中。<br/>
/// 已显式设置的文档分组不会被覆盖
/// </summary>
public sealed class EServiceDocumentConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        ArgumentNullException.ThrowIfNull(application);

        foreach (var controller in application.Controllers)
        {
            if (!string.IsNullOrEmpty(controller.ApiExplorer.GroupName))
            {
                continue;
            }
            // IsVisible is nullable; only an explicit false skips the controller, while null
            // counts as visible.
            if (controller.ApiExplorer.IsVisible == false)
            {
                continue;
            }
            controller.ApiExplorer.GroupName = ResolveSegment(controller);
        }
    }

    /// <summary>
    /// 解析分组：优先取控制器选择器、其次操作选择器路由模板中的已知第一段；
    /// 都没有时取服务路由模板的第一段
    /// </summary>
    private static string ResolveSegment(ControllerModel controller)
    {
        // The fallback always yields api, pub or task, because EServiceRouteResolver returns only
        // those three templates.
        return FirstSegmentOf(controller)
               ?? SegmentOfTemplate(EServiceRouteResolver.Resolve(controller.ControllerType));
    }

    /// <summary>依次从控制器、操作的路由模板中查找已知的第一段，没有则返回null</summary>
    private static string FirstSegmentOf(ControllerModel controller)
    {
        foreach (var selector in controller.Selectors)
        {
            var hit = Head(selector.AttributeRouteModel?.Template);
            if (hit is not null)
            {
                return hit;
            }
        }

        foreach (var action in controller.Actions)
        {
            foreach (var selector in action.Selectors)
            {
                var hit = Head(selector.AttributeRouteModel?.Template);
                if (hit is not null)
                {
                    return hit;
                }
            }
        }

        return null;
    }

    /// <summary>路由模板第一段为已知文档段时返回该段，否则返回null</summary>
    private static string Head(string template)
    {
        if (string.IsNullOrWhiteSpace(template))
        {
            return null;
        }
        // The check is case-sensitive, so a template starting with Api/ does not match and the
        // search moves on to the next selector.
        var head = template.Split('/')[0].Trim();
        return IsKnownSegment(head) ? head : null;
    }

    /// <summary>判断第一段是否为已知的文档段（"api"/"pub"/"task"）</summary>
    /// <param name="segment">路由模板的第一段</param>
    private static bool IsKnownSegment(string segment)
    {
        return segment == "api" || segment == "pub" || segment == "task";
    }

    /// <summary>获取路由模板的第一段</summary>
    public static string SegmentOfTemplate(string template)
    {
        if (string.IsNullOrWhiteSpace(template))
        {
            throw new ArgumentException("路由模板不能为空。", nameof(template));
        }

        // Example: pub/[controller]/[action] gives pub; a template with no slash is returned
        // whole, trimmed.
        return template.Split('/')[0].Trim();
    }
}
