using System.IO;
using System.Security;
using System.Text;

namespace BribeVik.Framework.Core.Host;

/// <summary>
/// 控制台输出编码安全网：解决 Windows 控制台默认 GBK（936）代码页下，
/// ILogger/JSON 等写出的 UTF-8 中文字节被按 GBK 解码而呈现为乱码的问题。
///
/// 编码选择由环境变量 BRIBEVIK_CONSOLE_ENCODING 决定：
///   "utf-8"   （默认；亦可 "gb2312" 等具体编码名）
///   "default" （或 off/none：保持宿主默认）
///
/// 安全性：在 try 中尝试设置；不支持改写控制台编码的环境属正常降级
/// （捕获后静默跳过，不影响启动）。该方法幂等，可在 Main() 最早期调用。
/// </summary>
public static class EConsoleEncoding
{
    public const string EnvironmentVariableName = "BRIBEVIK_CONSOLE_ENCODING";

    public const string DefaultEncodingName = "utf-8";

    /// <summary>
    /// No byte-order mark, so none is written at the start of console output.
    /// </summary>
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    static EConsoleEncoding()
    {
        // 必须先注册 CodePages 提供程序：Core 默认构建只原生支持 UTF-8/16/32 与 Latin-1，
        // 不注册则 Encoding.GetEncoding("gb2312") 会抛 ArgumentException（指定任何 GB/BIG5
        // 控制台编码名都会失败）。提供程序为进程级一次性注册，开销仅在静态初始化时发生一次。
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>按环境变量解析编码名并设置 Console.OutputEncoding。幂等、永不抛出。</summary>
    public static void EnsureUtf8()
    {
        // An unset variable resolves to UTF-8.
        Ensure(Environment.GetEnvironmentVariable(EnvironmentVariableName));
    }

    /// <summary>按给定配置值设置 Console.OutputEncoding。配置值为空时回退 UTF-8；"default"（或 off/none）表示保持宿主默认。幂等、永不抛出。</summary>
    public static void Ensure(string? configured)
    {
        var encoding = Resolve(configured);
        // Unknown names also resolve to null, so they leave the host default in place too.
        if (encoding is null) return; // 显式 default/off：保持宿主默认

        try
        {
            // 已是目标编码则跳过
            if (Console.OutputEncoding.CodePage == encoding.CodePage)
            {
                return;
            }

            Console.OutputEncoding = encoding;
        }
        // 非交互(重定向)/Android/局部权限/编码名不被支持 等环境不可设置或不可重设控制台编码：
        // 写控制台的典型异常为 IOException（主要非交互重定向）/ArgumentException（编码不支持控制台写入，
        // 如 UTF-7/UTF-32 或宿主已替换编码）/PlatformNotSupportedException（Android、Mac Catalyst 不支持改写）/
        // SecurityException（全信任受限环境）。精确捕获此集，而非笼统的 Exception（吞 OOM/SOE 属反模式）。
        catch (IOException) { /* intentionally ignored: non-interactive / no console */ }
        catch (ArgumentException) { /* encoding 不被控制台支持 (e.g. UTF-7) — fall back to host default */ }
        catch (PlatformNotSupportedException) { /* Android / Mac Catalyst */ }
        catch (SecurityException) { /* 全信任受限环境不可改写 */ }
    }

    /// <summary>将配置值解析为 Encoding。返回 null 表示宿主默认。</summary>
    public static Encoding? Resolve(string? configured)
    {
        // Blank or whitespace falls back to "utf-8"; other names are trimmed, so " GB2312 "
        // resolves like "gb2312".
        var name = string.IsNullOrWhiteSpace(configured) ? DefaultEncodingName : configured.Trim();

        if (name.Equals("default", StringComparison.OrdinalIgnoreCase) ||
            name.Equals("off", StringComparison.OrdinalIgnoreCase) ||
            name.Equals("none", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // "utf-8" and "utf8" return the BOM-less instance rather than GetEncoding's UTF-8, which
        // carries a BOM preamble.
        if (name.Equals(DefaultEncodingName, StringComparison.OrdinalIgnoreCase) ||
            name.Equals("utf8", StringComparison.OrdinalIgnoreCase))
        {
            return Utf8NoBom;
        }

        try
        {
            // Code-page names like gb2312 resolve only because the static constructor registered
            // the provider.
            return Encoding.GetEncoding(name);
        }
        catch (ArgumentException)
        {
            // 未知编码名：静默降级为宿主默认，沿用本类的软降级（永不抛出）不变量
            return null;
        }
    }
}
