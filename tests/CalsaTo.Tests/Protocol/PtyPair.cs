using System.Diagnostics;

namespace CalsaTo.Tests.Protocol;

/// <summary>
/// Two joined ptys from socat, standing for a serial line: the program opens Host, a device
/// stand-in opens Device.
/// </summary>
public sealed class PtyPair : IDisposable
{
    private readonly Process _socat;

    private PtyPair(string dir)
    {
        Host = $"{dir}/host";
        Device = $"{dir}/device";
        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Host} pty,raw,echo=0,link={Device}")
            { RedirectStandardError = true })!;
    }

    public string Host { get; }
    public string Device { get; }

    public static async Task<PtyPair> OpenAsync()
    {
        var pair = new PtyPair(Directory.CreateTempSubdirectory().FullName);
        while (!File.Exists(pair.Device) || !File.Exists(pair.Host))
            await Task.Delay(20);
        return pair;
    }

    public void Dispose() => _socat.Kill();
}
