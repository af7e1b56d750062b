using System.Reflection;
using BribeVik.Framework.Dependency;

namespace BribeVik.Framework.Modules;

/// <summary>
/// 模块启动：沿 <see cref="DependsOnAttribute"/> 深度优先遍历，依赖先于依赖方，每个模块只启动一次
/// </summary>
public static class EModuleStarter
{
    /// <summary>启动模块：依次设置依赖管理器并预初始化</summary>
    public static void Start(Type startupModuleType, IocManager iocManager)
    {
        var ordered = new List<Type>();
        Visit(startupModuleType, ordered);

        foreach (var type in ordered)
        {
            // CreateInstance needs a public parameterless constructor, and the cast requires an
            // EModule.
            var module = (EModule)Activator.CreateInstance(type);
            module.IocManager = iocManager;
            module.PreInitialize();
        }
    }

    /// <summary>
    /// Depth-first walk that appends a type only after all of its dependencies have been appended.
    /// </summary>
    private static void Visit(Type moduleType, List<Type> ordered)
    {
        // A type already placed, for example one reached through two modules, is not visited
        // again.
        if (ordered.Contains(moduleType))
        {
            return;
        }

        foreach (var dependsOn in moduleType.GetCustomAttributes<DependsOnAttribute>())
        {
            foreach (var dependency in dependsOn.DependedModuleTypes)
            {
                Visit(dependency, ordered);
            }
        }

        // Example: A depends on B and C, and B depends on C. Visiting A reaches B, which adds C
        // and then B; C is then skipped; finally A is added, giving C, B, A.
        ordered.Add(moduleType);
    }
}
