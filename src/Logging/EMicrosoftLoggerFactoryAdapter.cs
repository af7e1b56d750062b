/*
 * Castle logger factory that returns one cached EMicrosoftLoggerAdapter per logger name, all
 * wrapping the same Microsoft factory. The type overloads key by full type name, and the level
 * arguments are ignored.
 */
using System.Collections.Concurrent;
using Castle.Core.Logging;

namespace BribeVik.Framework.Core.Logging;

public sealed class EMicrosoftLoggerFactoryAdapter : ILoggerFactory
{
    private readonly Microsoft.Extensions.Logging.ILoggerFactory _loggerFactory;
    /// <summary>
    /// The cache uses ordinal comparison, so "App" and "app" get separate adapters.
    /// </summary>
    private readonly ConcurrentDictionary<string, ILogger> _loggers =
        new(StringComparer.Ordinal);

    public EMicrosoftLoggerFactoryAdapter(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory
            ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    public ILogger Create(Type type)
    {
        return Create(type?.FullName ?? string.Empty);
    }

    /// <summary>
    /// The requested level is ignored, because filtering happens in Microsoft logging.
    /// </summary>
    public ILogger Create(Type type, LoggerLevel level)
    {
        return Create(type?.FullName ?? string.Empty);
    }

    public ILogger Create(string name)
    {
        var loggerName = name ?? string.Empty;

        // A static lambda plus a state argument avoids a closure. Under a race the lambda may run
        // twice, but only one adapter is stored and returned.
        return _loggers.GetOrAdd(
            loggerName,
            static (key, factory) => new EMicrosoftLoggerAdapter(factory, key),
            _loggerFactory);
    }

    public ILogger Create(string name, LoggerLevel level)
    {
        return Create(name);
    }
}
