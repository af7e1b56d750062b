using System.Text.Encodings.Web;
using System.Text.Json;

namespace BribeVik.Framework.Json;

/// <summary>
/// JSON 扩展
/// </summary>
public static class JsonExtensions
{
    // 不转义中文等非 ASCII 字符，便于阅读
    private static readonly JsonSerializerOptions Compact = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private static readonly JsonSerializerOptions Indented = new(Compact) { WriteIndented = true };

    /// <summary>将对象序列化为 JSON 文本</summary>
    /// <param name="obj">对象</param>
    /// <param name="indented">是否缩进</param>
    public static string ToJsonString(this object obj, bool indented)
    {
        return JsonSerializer.Serialize(obj, obj.GetType(), indented ? Indented : Compact);
    }
}
