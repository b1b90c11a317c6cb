/*
 * Stamps each message with the local time as hours:minutes:seconds and hands the result to
 * subscribers of NewLog.
 */
namespace Veldetec.CalsaTo.Logger;

public class ConsolePageLogger
{
    public event EventHandler<string> NewLog;

    public void Log(string log)
    {
        NewLog?.Invoke(this, $"{DateTime.Now.ToString("HH:mm:ss")}: {log}");
    }
}
