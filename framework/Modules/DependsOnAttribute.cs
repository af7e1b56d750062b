/*
 * Marks a module with the modules that must start before it. Several attributes on one class add
 * up.
 */
namespace BribeVik.Framework.Modules;

/// <summary>
/// 声明模块所依赖的模块
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class DependsOnAttribute : Attribute
{
    /// <summary>被依赖的模块类型</summary>
    public Type[] DependedModuleTypes { get; }

    public DependsOnAttribute(params Type[] dependedModuleTypes)
    {
        DependedModuleTypes = dependedModuleTypes;
    }
}
