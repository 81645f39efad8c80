/*
 * Starts the Avalonia desktop app with platform detection, the Inter font and warning-level trace
 * logging.
 */
using System;
using Avalonia;
using Avalonia.Logging;

namespace PokerEquityLab.App;

class Program
{
    /// <summary>
    /// Runs the main thread as a single-threaded COM apartment, as Windows UI needs.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UsePlatformDetect()
        .WithInterFont()
        .LogToTrace(LogEventLevel.Warning);
}
