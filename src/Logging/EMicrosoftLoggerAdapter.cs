/*
 * Adapts Castle's logger API onto a Microsoft ILogger. Each adapter wraps one Microsoft logger
 * created under its name. Child loggers get dotted names and are built from the same factory. Each
 * Castle call maps its level to the Microsoft level and is forwarded only when the Microsoft
 * logger has that level enabled.
 */
using Castle.Core.Logging;
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Core.Logging;

/// <summary>
/// 把 Castle LoggerLevel 桥接到 Microsoft ILogger。
///
/// 继承 <see cref="LevelFilteredLogger"/> 并把 Level 设为 Trace：Castle 侧不做级别过滤，
/// 所有级别都转发给 Microsoft ILogger，由其 IsEnabled 决定是否写出。
/// </summary>
public sealed class EMicrosoftLoggerAdapter : LevelFilteredLogger
{
    /// <summary>
    /// The factory is kept so that CreateChildLogger can build sibling adapters.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILoggerFactory _loggerFactory;
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public EMicrosoftLoggerAdapter(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, string name) : base(name)
    {
        _loggerFactory = loggerFactory
            ?? throw new ArgumentNullException(nameof(loggerFactory));
        // A null name becomes the empty category rather than being passed on as null.
        _logger = loggerFactory.CreateLogger(name ?? string.Empty);
        // With Level at Trace, the base class passes every level through, and filtering is left to
        // the Microsoft side.
        Level = LoggerLevel.Trace;
    }

    public override Castle.Core.Logging.ILogger CreateChildLogger(string loggerName)
    {
        // Example: Name "App" with loggerName "Db" gives "App.Db". An empty loggerName keeps
        // "App", and an empty Name gives just "Db".
        var fullName = string.IsNullOrEmpty(loggerName)
            ? Name
            : string.IsNullOrEmpty(Name) ? loggerName : $"{Name}.{loggerName}";
        return new EMicrosoftLoggerAdapter(_loggerFactory, fullName);
    }

    protected override void Log(LoggerLevel loggerLevel, string loggerName, string message, Exception exception)
    {
        var microsoftLevel = ToMicrosoftLogLevel(loggerLevel);

        // Castle levels outside the mapped six become None and are dropped.
        if (microsoftLevel == LogLevel.None || !_logger.IsEnabled(microsoftLevel))
        {
            return;
        }

        // The formatter returns the message unchanged, and no event id is attached.
        _logger.Log(microsoftLevel, default(EventId), message, exception, static (state, _) => state);
    }

    private static LogLevel ToMicrosoftLogLevel(LoggerLevel loggerLevel)
    {
        return loggerLevel switch
        {
            LoggerLevel.Fatal => LogLevel.Critical,
            LoggerLevel.Error => LogLevel.Error,
            LoggerLevel.Warn => LogLevel.Warning,
            LoggerLevel.Info => LogLevel.Information,
            LoggerLevel.Debug => LogLevel.Debug,
            LoggerLevel.Trace => LogLevel.Trace,
            _ => LogLevel.None
        };
    }
}
