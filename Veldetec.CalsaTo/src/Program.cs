using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Serilog;

namespace Veldetec.CalsaTo;

class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Exceptions escaping startup or the desktop lifetime land here and are only logged, so
        // the process exits quietly instead of crashing with a dialog.
        try
        {
            // Set before the app is built so that errors from reactive pipelines go to this
            // handler from the first subscription.
            RxApp.DefaultExceptionHandler = new ObservableExceptionHandler();
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args, ShutdownMode.OnMainWindowClose);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Something very bad happened");
        }
    }
    
    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();
}
