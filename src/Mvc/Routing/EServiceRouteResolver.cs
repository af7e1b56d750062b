/*
 * Maps a controller type to one of three fixed route templates. Task detection runs before Pub
 * detection, so a type that matches both, such as an IPubService implementation in a TaskServices
 * namespace, gets the task template. Detection uses the namespace, the type-name suffix and, for
 * Pub only, the IPubService interface.
 */
using System;
using BribeVik.Framework.Application.Services;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// 根据控制器类型解析服务路由模板：<br/>
/// - Task 入口：task/[controller]/[action]；<br/>
/// - Pub 入口：pub/[controller]/[action]；<br/>
/// - 其余：api/[controller]/[action]
/// </summary>
public static class EServiceRouteResolver
{
    /// <summary>任务服务命名空间片段</summary>
    private const string TaskServicesNamespace = ".TaskServices";

    /// <summary>任务控制器的名称后缀</summary>
    private const string TaskControllerSuffix = "TaskController";

    /// <summary>Pub 服务命名空间片段</summary>
    private const string PubServicesNamespace = ".PubServices";

    /// <summary>Pub控制器的名称后缀</summary>
    private const string PubControllerSuffix = "PubController";

    /// <summary>
    /// 从控制器类型中获得路由模板
    /// Task namespace~/TaskController: task/[controller]/[action];
    /// Pub namespace~/PubController: pub/[controller]/[action];
    /// 其余为 api/[controller]/[action]
    /// </summary>
    /// <param name="controllerType">控制器类型</param>
    public static string Resolve(Type controllerType)
    {
        ArgumentNullException.ThrowIfNull(controllerType);

        if (IsTaskEntry(controllerType))
        {
            return "task/[controller]/[action]";
        }
        if (IsPubEntry(controllerType))
        {
            return "pub/[controller]/[action]";
        }

        return "api/[controller]/[action]";
    }

    /// <summary>判断是否为 Task 入口（任务服务命名空间或任务控制器）</summary>
    /// <param name="type">控制器类型</param>
    private static bool IsTaskEntry(Type type)
    {
        return InNamespace(type, TaskServicesNamespace) || EndsWith(type.Name, TaskControllerSuffix);
    }

    /// <summary>判断是否为 Pub 端点入口（实现 IPubService、位于 Pub 服务命名空间或 Pub 控制器）</summary>
    /// <param name="type">控制器类型</param>
    private static bool IsPubEntry(Type type)
    {
        // Name suffixes are checked on Type.Name, which for a generic type definition includes its
        // arity marker, so FooPubController`1 does not end with PubController.
        return typeof(IPubService).IsAssignableFrom(type)
               || InNamespace(type, PubServicesNamespace)
               || EndsWith(type.Name, PubControllerSuffix);
    }

    /// <summary>
    /// 判断类型的命名空间是否等于、结尾于或包含指定命名空间段（例如".TaskServices"、".PubServices"）
    /// </summary>
    /// <param name="type">类型</param>
    /// <param name="segment">命名空间段（如".TaskServices"）</param>
    private static bool InNamespace(Type type, string segment)
    {
        var ns = type.Namespace;
        if (string.IsNullOrEmpty(ns))
        {
            return false;
        }

        // Example with .TaskServices: TaskServices matches exactly, Shop.TaskServices matches by
        // suffix, and Shop.TaskServices.Orders matches by containment, while Shop.MyTaskServices
        // and Shop.TaskServicesX do not match.
        var exact = segment.TrimStart('.');
        // All namespace comparisons are ordinal, so the case must match exactly.
        return ns.Equals(exact, StringComparison.Ordinal)
               || ns.EndsWith(segment, StringComparison.Ordinal)
               || ns.Contains(segment + ".", StringComparison.Ordinal);
    }

    /// <summary>判断名称是否以指定后缀结尾（且名称长于后缀）</summary>
    private static bool EndsWith(string name, string suffix)
    {
        // The name must be longer than the suffix, so a type named exactly TaskController or
        // PubController falls through to the later checks.
        return name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal);
    }
}
