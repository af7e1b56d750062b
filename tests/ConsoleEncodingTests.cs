/*
 * Tests how the console output encoding is chosen from an environment variable. A named encoding
 * is applied, "off"-like values leave the current one alone, and an unset or blank value gives
 * UTF-8 without a byte-order mark. Console and environment are restored afterwards because both
 * are process-wide.
 */
using BribeVik.Framework.Core.Host;

namespace BribeVik.Framework.Core.Tests;

public class ConsoleEncodingTests
{
    [Fact]
    public void EnsureUtf8FollowsTheEnvironmentVariable()
    {
        var original = Console.OutputEncoding;
        try
        {
            Environment.SetEnvironmentVariable(EConsoleEncoding.EnvironmentVariableName, "gb2312");
            EConsoleEncoding.EnsureUtf8();
            Assert.Equal(936, Console.OutputEncoding.CodePage);

            // off keeps whatever the host has
            Environment.SetEnvironmentVariable(EConsoleEncoding.EnvironmentVariableName, "off");
            EConsoleEncoding.EnsureUtf8();
            // The expected value is the one the previous step set, not the encoding the test
            // started with.
            Assert.Equal(936, Console.OutputEncoding.CodePage);

            Environment.SetEnvironmentVariable(EConsoleEncoding.EnvironmentVariableName, null);
            EConsoleEncoding.EnsureUtf8();
            // An unset variable falls back to UTF-8.
            Assert.Equal(65001, Console.OutputEncoding.CodePage);
        }
        finally
        {
            Environment.SetEnvironmentVariable(EConsoleEncoding.EnvironmentVariableName, null);
            // Restored because other tests in the same process share the console.
            Console.OutputEncoding = original;
        }
    }

    /// <summary>
    /// Names are trimmed and matched without regard to case. "Default", "none" and unknown names
    /// resolve to null rather than throwing.
    /// </summary>
    [Theory]
    [InlineData(null, 65001)]
    [InlineData("  ", 65001)]
    [InlineData("UTF8", 65001)]
    [InlineData(" GB2312 ", 936)]
    [InlineData("Default", null)]
    [InlineData("none", null)]
    [InlineData("no-such-encoding", null)]
    public void ResolveRules(string? configured, int? codePage)
    {
        var encoding = EConsoleEncoding.Resolve(configured);

        Assert.Equal(codePage, encoding?.CodePage);
        if (codePage == 65001)
        {
            // A UTF-8 result must have an empty preamble, so no byte-order mark reaches the
            // console.
            Assert.Empty(encoding!.GetPreamble());
        }
    }
}
