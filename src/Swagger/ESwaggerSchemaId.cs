using System;
using System.Collections.Generic;
using System.Threading;

namespace BribeVik.Framework.Core.Swagger;

/// <summary>
/// 将 .NET 类型转换为 Swagger schema ID
/// </summary>
internal static partial class ESwaggerSchemaId
{
    /// <summary>冲突类型的 schema ID 表（进程内只构建一次）</summary>
    private static readonly Lazy<IReadOnlyDictionary<string, string>> ConflictingIds =
        new(BuildConflictingIds, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// 解析类型在OpenAPI文档（Components.Schemas）中注册的键。<br/>
    /// 常规类型键为与 SwaggerGen 默认规则一致的短名；<br/>
    /// 仅当两个（或更多）类型同名时，才会被替换为"{程序集名短名}_{类型名}"等带前缀形式的键，以避免运行时抛出：<br/>
    /// "Conflicting schemaIds: Duplicate schemaIds detected for types ..."
    /// </summary>
    /// <param name="type">要映射的schema类型</param>
    public static string Resolve(Type type)
    {
        // 传入null会抛出异常。
        ArgumentNullException.ThrowIfNull(type);

        // The conflict table is built on first use from the assemblies loaded at that moment, and
        // assemblies loaded later are not included. Only types in a clashing group get a prefixed
        // id.
        return ConflictingIds.Value.TryGetValue(Identity(type), out var id) ? id : ShortName(type);
    }
}
