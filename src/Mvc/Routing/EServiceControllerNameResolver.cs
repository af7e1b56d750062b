/*
 * Derives a controller name from a type name. It first removes any generic arity marker, then the
 * first matching suffix, trying Controller before the service suffixes in their listed order.
 */
using System;

namespace BribeVik.Framework.Core.Mvc.Routing;

/// <summary>
/// 根据控制器类型解析控制器名称：<br/>
/// 先去除泛型元数后缀，再去除 "Controller" 或已知服务后缀（"AppService"、"PubService"、"TaskService"）。
/// </summary>
public static class EServiceControllerNameResolver
{
    /// <summary>控制器名称后缀</summary>
    private const string ControllerSuffix = "Controller";

    /// <summary>服务后缀</summary>
    private static readonly string[] ServiceSuffixes = ["AppService", "PubService", "TaskService"];

    /// <summary>从类型名删除控制器后缀或已知服务后缀</summary>
    /// <param name="controllerType">控制器类型（例如「BlogController」「BlogAppService」）</param>
    /// <returns>控制器名称</returns>
    public static string Resolve(Type controllerType)
    {
        ArgumentNullException.ThrowIfNull(controllerType);

        var name = StripGenericArity(controllerType.Name);
        // Example: BlogAppService becomes Blog, Repo`1 becomes Repo, and a name with no known
        // suffix is returned unchanged.
        if (TryStrip(name, ControllerSuffix, out var baseName))
        {
            return baseName;
        }

        foreach (var suffix in ServiceSuffixes)
        {
            if (TryStrip(name, suffix, out baseName))
            {
                return baseName;
            }
        }

        return name;
    }

    private static bool TryStrip(string name, string suffix, out string result)
    {
        result = name;
        // A name equal to the suffix is not stripped, so a type named exactly AppService keeps its
        // name instead of becoming empty.
        if (name.Length <= suffix.Length || !name.EndsWith(suffix, StringComparison.Ordinal))
        {
            return false;
        }

        result = name[..^suffix.Length];
        return true;
    }

    /// <summary>去除反射类型名称中的泛型元数后缀（例如「Dto`1」）</summary>
    private static string StripGenericArity(string name)
    {
        var index = name.IndexOf('`');
        return index < 0 ? name : name[..index];
    }
}
