using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BribeVik.Framework.Core.Swagger;

/// <summary>
/// 将 .NET 类型转换为 Swagger schema ID
/// </summary>
internal static partial class ESwaggerSchemaId
{
    /// <summary>
    /// 为短名产生冲突的每个类型生成唯一的schema ID，
    /// 如『{程序集短名}_{类型短名}』（例如"AppService_BlogDto"）；
    /// 若程序集短名也相同，则使用以下划线连接的完整程序集名作为前缀；
    /// 同一程序集中的同名类型再在前缀后接上类型的完整名称（含命名空间与外层类型）。
    /// </summary>
    private static IReadOnlyDictionary<string, string> BuildConflictingIds()
    {
        var byShortName = new Dictionary<string, List<Type>>(StringComparer.Ordinal);
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // 1) 分组所有类型（去重），按短名
        foreach (var type in EnumerateAllTypes())
        {
            // A type already seen under the same identity is skipped, so it is never counted twice
            // and cannot clash with itself.
            if (!seen.Add(Identity(type)))
            {
                continue;
            }
            var key = ShortName(type);
            if (!byShortName.TryGetValue(key, out var list))
            {
                list = new List<Type>(2);
                byShortName[key] = list;
            }
            list.Add(type);
        }

        // 2) 仅为冲突组（同一短名下至少两个类型）生成唯一的schema ID，其余类型不受影响
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (name, group) in byShortName)
        {
            // Groups with one member get no entry and keep the default short name.
            if (group.Count < 2)
            {
                continue;
            }

            var assemblyShortNames = group.Select(t => AssemblyShortName(t.Assembly)).ToList();
            // Example: Sample.AppService and Other.AppService both shorten to AppService, so the
            // ids become Sample_AppService_BlogDto and Other_AppService_BlogDto.
            var duplicateAssemblyShortName = assemblyShortNames.Count != assemblyShortNames.Distinct(StringComparer.Ordinal).Count();
            var assemblyNames = group.Select(t => t.Assembly.GetName().Name).ToList();
            foreach (var type in group)
            {
                // When short names repeat, every type in the group uses its full assembly name,
                // including types whose short name was unique.
                var assemblyPrefix = duplicateAssemblyShortName
                    ? (type.Assembly.GetName().Name ?? "Unknown").Replace('.', '_')
                    : AssemblyShortName(type.Assembly);
                // Keyed by Identity so that Resolve finds the entry with the same key.
                // Types of one assembly differ only by namespace or declaring type, so those are added.
                result[Identity(type)] = assemblyNames.Count(n => n == type.Assembly.GetName().Name) > 1
                    ? (assemblyPrefix + "_" + (type.FullName ?? name)).Replace('.', '_').Replace('+', '_')
                    : assemblyPrefix + "_" + name;
            }
        }

        return result;
    }

    /// <summary>
    /// 枚举所有已加载的非动态程序集中的类型（跳过编译器生成的类型）
    /// </summary>
    private static IEnumerable<Type> EnumerateAllTypes()
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.IsDynamic)
            {
                continue;
            }

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // A partially loadable assembly still contributes the types that did load. Null
                // entries are the ones that failed.
                types = ex.Types.Where(t => t is not null).Cast<Type>().ToArray();
            }
            catch
            {
                // Any other failure skips only this assembly, so building the table never aborts.
                continue;
            }
            foreach (var t in types)
            {
                // 跳过名称中带有 '<' 的编译器生成类型
                if (t.Name.Contains('<'))
                {
                    continue;
                }
                yield return t;
            }
        }
    }

    /// <summary>
    /// 精确的类型标识符：优先使用程序集限定名，以区分不同程序集中的同名类型
    /// </summary>
    /// <param name="type">类型</param>
    private static string Identity(Type type)
    {
        // AssemblyQualifiedName can be null, for example for generic parameters, so shorter names
        // are used as fallbacks.
        return type.AssemblyQualifiedName ?? type.FullName ?? type.Name;
    }

    /// <summary>
    /// 与SwaggerGen默认规则一致的短名
    /// </summary>
    /// <param name="type">类型</param>
    private static string ShortName(Type type)
    {
        if (type.IsConstructedGenericType)
        {
            // Argument ids come before the base id without its arity: List<BlogDto> gives
            // BlogDtoList, and Dictionary<string, List<int>> gives StringInt32ListDictionary.
            // Clashing arguments and definitions keep their prefixed ids.
            var arguments = string.Concat(type.GetGenericArguments().Select(Resolve));
            var baseName = Resolve(type.GetGenericTypeDefinition()).Split('`', StringSplitOptions.None)[0];
            return arguments + baseName;
        }

        // int[] gives Int32Array. Open generic definitions are not constructed, so they keep their
        // arity suffix, as in List`1.
        return type.Name.Replace("[]", "Array");
    }

    /// <summary>
    /// 程序集的短名称（即程序集名称的最后一个点段，例如
    /// "Sample.AppService" -> "AppService"）
    /// </summary>
    /// <param name="assembly">程序集</param>
    private static string AssemblyShortName(Assembly assembly)
    {
        var name = assembly.GetName().Name ?? "Unknown";
        var lastDot = name.LastIndexOf('.');
        // 没有点或以点结尾时保留完整名称，保证总能得到非空字符串
        return lastDot >= 0 && lastDot < name.Length - 1
            ? name[(lastDot + 1)..]
            : name;
    }
}
