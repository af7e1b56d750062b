/*
 * Checks the adapter that lets Castle-style loggers write through Microsoft logging. It tests that
 * the app's container hands out the bridge, how Castle levels map to Microsoft levels, and how
 * logger names combine and are reused. Each test builds its own factory over a fresh collecting
 * sink with Information as the minimum level.
 */
using BribeVik.Framework.Core.Logging;
using Castle.Core.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ILoggerFactory = Castle.Core.Logging.ILoggerFactory;

namespace BribeVik.Framework.Core.Tests;

public class LoggingBridgeTests
{
    private readonly ListLoggerProvider _sink = new();
    private readonly EMicrosoftLoggerFactoryAdapter _factory;

    public LoggingBridgeTests()
    {
        // The Information minimum means a Debug call must produce no entry, which the level test
        // relies on.
        _factory = new EMicrosoftLoggerFactoryAdapter(Microsoft.Extensions.Logging.LoggerFactory.Create(b => b.AddProvider(_sink).SetMinimumLevel(LogLevel.Information)));
    }

    [Fact]
    public async Task CastleLoggerFromTheAppWritesThroughMicrosoftLogging()
    {
        await using var app = await TestApp.StartAsync(logs: _sink);

        // The placeholders survive as written, so the message is passed on without formatting. The
        // child name joins the parent's with a dot.
        app.Services.GetRequiredService<ILoggerFactory>().Create("App").CreateChildLogger("Db").Warn("连接 {0} 失败 {Name}");

        Assert.Contains(("App.Db", LogLevel.Warning, "连接 {0} 失败 {Name}"), _sink.Entries);
    }

    [Theory]
    [InlineData(LoggerLevel.Fatal, LogLevel.Critical)]
    [InlineData(LoggerLevel.Error, LogLevel.Error)]
    [InlineData(LoggerLevel.Info, LogLevel.Information)]
    [InlineData(LoggerLevel.Debug, null)]
    public void LevelsMapAndMicrosoftFilteringDecides(LoggerLevel castleLevel, LogLevel? expected)
    {
        var logger = (EMicrosoftLoggerAdapter)_factory.Create(typeof(LoggingBridgeTests));
        switch (castleLevel)
        {
            case LoggerLevel.Fatal: logger.Fatal("m"); break;
            case LoggerLevel.Error: logger.Error("m"); break;
            case LoggerLevel.Info: logger.Info("m"); break;
            default: logger.Debug("m"); break;
        }

        // SingleOrDefault also asserts there is at most one entry. For Debug the minimum level
        // leaves none, giving null.
        Assert.Equal(expected, _sink.Entries.Select(e => (LogLevel?)e.Level).SingleOrDefault());
        // The category is the full name of the type the logger was created for.
        Assert.All(_sink.Entries, e => Assert.Equal(typeof(LoggingBridgeTests).FullName, e.Category));
    }

    [Fact]
    public void NamesJoinWithDotsAndLoggersAreReusedPerName()
    {
        // Same name gives the same instance, and names are case-sensitive.
        Assert.Same(_factory.Create("App"), _factory.Create("App"));
        Assert.NotSame(_factory.Create("App"), _factory.Create("app"));
        // An empty part adds no dot: "" with "Db" gives "Db", and "App" with "" gives "App".
        Assert.Equal("Db", ((EMicrosoftLoggerAdapter)_factory.Create("").CreateChildLogger("Db")).Name);
        Assert.Equal("App", ((EMicrosoftLoggerAdapter)_factory.Create("App").CreateChildLogger("")).Name);
    }
}
