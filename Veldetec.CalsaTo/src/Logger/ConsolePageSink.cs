/*
 * Sends Serilog events to a ConsolePageLogger. Each event is rendered to plain text with the given
 * format provider and passed to Log, which stamps the time and raises NewLog. The extension method
 * lets a logger configuration add this sink through WriteTo.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Configuration;

namespace Veldetec.CalsaTo.Logger;

public class ConsolePageSink : ILogEventSink
{
    private readonly IFormatProvider _formatProvider;
    private readonly ConsolePageLogger _logger;

    public ConsolePageSink(ConsolePageLogger logger, IFormatProvider formatProvider)
    {
        _logger = logger;
        _formatProvider = formatProvider;
    }

    public void Emit(LogEvent logEvent)
    {
        _logger.Log(logEvent.RenderMessage(_formatProvider));
    }
}

public static class SerilogExtensions
{
    public static LoggerConfiguration ConsolePageSink(
        this LoggerSinkConfiguration loggerConfiguration, ConsolePageLogger consolePageLogger, IFormatProvider fmtProvider = null)
    {
        return loggerConfiguration.Sink(new ConsolePageSink(consolePageLogger, fmtProvider));
    }
}
