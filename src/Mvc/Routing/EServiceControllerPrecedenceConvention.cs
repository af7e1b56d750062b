using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// 自动生成控制器相对于手写控制器的让步约定。<br/>
/// 若手写控制器已占用相同的地址前缀，则手写控制器优先，
/// 对应的自动生成控制器被整体移除，并记录警告。
/// </summary>
public sealed class EServiceControllerPrecedenceConvention : IApplicationModelConvention
{
    /// <summary>
    /// May be null, in which case warnings are not logged.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>构造函数</summary>
    /// <param name="logger">日志记录器（可为空）</param>
    public EServiceControllerPrecedenceConvention(ILogger logger = null)
    {
        _logger = logger;
    }

    public void Apply(ApplicationModel application)
    {
        ArgumentNullException.ThrowIfNull(application);

        // 第一阶段：先构建手写控制器占用的地址前缀集合（大小写不敏感）
        var handwrittenPrefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var controller in application.Controllers)
        {
            if (IsAutoController(controller.ControllerType))
            {
                continue;
            }

            // A handwritten controller without an attribute route yields an empty prefix and
            // reserves nothing.
            var prefix = ComputeAddressPrefix(controller);
            if (prefix.Length > 0)
            {
                handwrittenPrefixes.Add(prefix);
            }
        }

        // 阶段 2：按逆序删除与已占用地址前缀冲突的自动形态控制器，并记录警告。
        // 逆序删除不会影响尚未处理的索引；手写控制器从不移动。
        for (var index = application.Controllers.Count - 1; index >= 0; index--)
        {
            var controller = application.Controllers[index];
            if (!IsAutoController(controller.ControllerType))
            {
                continue;
            }

            var prefix = ComputeAddressPrefix(controller);
            // Auto controllers without a route template are never removed.
            if (prefix.Length == 0)
            {
                continue;
            }

            // Recording the kept auto controller's prefix means another auto controller with the
            // same prefix at a lower index is removed later. Of several clashing auto controllers,
            // only the one with the highest index survives.
            if (!handwrittenPrefixes.Contains(prefix))
            {
                handwrittenPrefixes.Add(prefix);
                continue;
            }

            _logger?.LogWarning(
                "自动 Controller 形态的服务 {Service} 与既有手写控制器占用同一地址前缀 {Prefix}，" +
                "按「手写控制器优先」整体退让，该服务不生成任何端点。要启用自动形态，请删除对应的转发控制器。",
                controller.ControllerType.FullName, prefix);
            application.Controllers.RemoveAt(index);
        }
    }

    /// <summary>
    /// 自动生成的控制器：实现 IAppService 但不派生自 MVC
    /// <see cref="Microsoft.AspNetCore.Mvc.ControllerBase"/> 的类型
    /// </summary>
    private static bool IsAutoController(Type controllerType)
    {
        return typeof(Application.Services.IAppService).IsAssignableFrom(controllerType)
               && !typeof(Microsoft.AspNetCore.Mvc.ControllerBase).IsAssignableFrom(controllerType);
    }

    /// <summary>
    /// 计算控制器的地址前缀：取第一个选择器的路由模板，
    /// 去除占位符<c>[action]</c>并将<c>[controller]</c>替换为控制器名称（例如
    /// "api/AppUsers/[action]" 与 "api/[controller]/[action]" 均得到
    /// "api/AppUsers"）。<br/>
    /// 如果控制器没有路由模板，则返回 <see cref="string.Empty"/>
    /// </summary>
    private static string ComputeAddressPrefix(ControllerModel controller)
    {
        var template = controller.Selectors.Count == 0 ? null : controller.Selectors[0].AttributeRouteModel?.Template;
        if (string.IsNullOrEmpty(template))
        {
            return string.Empty;
        }

        var segments = new List<string>();
        foreach (var raw in template.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (raw.Equals("[action]", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Segments are matched case-insensitively, and the prefix set ignores case too, so
            // api/Blog and API/blog clash. Example: template task/[controller]/[action] with
            // ControllerName Report gives the segments task and Report, joined as task/Report.
            segments.Add(raw.Equals("[controller]", StringComparison.OrdinalIgnoreCase)
                ? controller.ControllerName
                : raw);
        }

        return string.Join('/', segments);
    }
}
