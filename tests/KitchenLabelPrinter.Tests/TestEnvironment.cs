using System.Runtime.CompilerServices;

namespace KitchenLabelPrinter.Tests;

/// <summary>
/// Points every run's settings (LocalApplicationData follows XDG_DATA_HOME on Mono) and the
/// winspool stand-in's printers at a fresh temporary folder, before any test touches AppConfig.
/// </summary>
internal static class TestEnvironment
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "klp-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("WINSPOOL_DIR", Path.Combine(Root, "printers"));
        Directory.CreateDirectory(Path.Combine(Root, "printers"));
    }

    /// <summary>Makes a printer of the winspool stand-in and returns its folder.</summary>
    public static string NewPrinter(string name)
    {
        return Directory.CreateDirectory(Path.Combine(Root, "printers", name)).FullName;
    }
}
