/*
 * Test sink that records every log call, as category, level and formatted message, into a queue
 * the tests then inspect.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace BribeVik.Framework.Core.Tests;

/// <summary>Collects every log entry written through Microsoft logging.</summary>
public sealed class ListLoggerProvider : ILoggerProvider
{
    /// <summary>
    /// Shared by every logger this provider creates, so one queue collects all categories; it is
    /// concurrent because requests log from several threads.
    /// </summary>
    public ConcurrentQueue<(string Category, LogLevel Level, string Message)> Entries { get; } = new();

    public ILogger CreateLogger(string categoryName) => new ListLogger(categoryName, Entries);

    public void Dispose()
    {
    }

    private sealed class ListLogger(string category, ConcurrentQueue<(string, LogLevel, string)> entries) : ILogger
    {
        /// <summary>
        /// Scopes are ignored, so scope data never reaches the entries.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Every level is enabled, leaving filtering to the factory's minimum level.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            => entries.Enqueue((category, logLevel, formatter(state, exception)));
    }
}
