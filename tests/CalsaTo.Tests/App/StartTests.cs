/*
 * Checks start-up: registration stops when no licence exists, and a licence whose signature does
 * not verify lists no controller. A full AppContainer opens the main window with its three tabs
 * and version, and routes Serilog output to the events view model.
 */
using Autofac;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Veldetec.CalsaTo;
using Veldetec.CalsaTo.Bootstrapping;
using Veldetec.CalsaTo.ViewModels;
using Veldetec.Raldezo.License;

namespace CalsaTo.Tests.App;

[Collection("Scheduler")]
public class StartTests
{
    [Fact]
    public void WithoutLicence_StartStopsAtLicenceCheck()
    {
        // Nothing is built: the full registration throws before any container exists.
        Assert.Throws<LicenseNotFoundException>(() => Bootstrapper.RegisterDependencies(new ContainerBuilder()));
    }

    [Fact]
    public void LicenceWhoseSignatureDoesNotVerify_IsRefused()
    {
        // A freshly generated key signed nothing, so the file's signature cannot verify against
        // its public key.
        using var key = System.Security.Cryptography.ECDsa.Create();
        var file = Path.Combine(AppContext.BaseDirectory, "forged.lic");
        File.WriteAllText(file, """{ "SerialNumber": "0A0B0C0D", "CreationDate": "2024-01-01T00:00:00", "Signature": "AAAA" }""");
        try
        {
            Assert.Empty(new CalsaTolerLicenseProvider(Convert.ToBase64String(key.ExportSubjectPublicKeyInfo())).GetLicensedControllers());
        }
        finally
        {
            // Deleted in finally, so the file is gone even when the assert fails.
            File.Delete(file);
        }
    }

    [AvaloniaFact]
    public void MainWindow_OpensWithThreeTabsAndVersion()
    {
        using var app = new AppContainer();
        var window = new MainWindow { DataContext = app.Resolve<MainWindowViewModel>() };

        window.Show();
        // Runs queued UI work so the window's visual tree is complete before it is searched.
        Dispatcher.UIThread.RunJobs();

        var tabs = window.GetVisualDescendants().OfType<TabControl>().Single();
        Assert.Equal(new[] { "Конфигурация", "Состояния", "События" }, tabs.Items.Cast<TabItem>().Select(t => t.Header));
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "1.0.0");
        window.Close();
    }

    [AvaloniaFact]
    public void Logger_FromAppsettings_WritesToEventsTab()
    {
        using var app = new AppContainer();
        var log = app.Resolve<LogViewModel>();

        // The template renders 7 into the text, which the check below expects at the line's end.
        app.Resolve<Serilog.ILogger>().Information("Проверка журнала {Number}", 7);
        Dispatcher.UIThread.RunJobs();

        Assert.Contains(log.ConsoleOutput, line => line.EndsWith(": Проверка журнала 7"));
    }
}
