using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("KitchenLabelPrinter.Tests.TestEnvironment", "KitchenLabelPrinter.Tests")]

namespace KitchenLabelPrinter.Tests;

/// <summary>
/// Runs before any test: points the settings (LocalApplicationData follows XDG_DATA_HOME on Mono)
/// and the winspool stand-in's printers at a fresh temporary folder, never at the user's.
/// </summary>
public class TestEnvironment : XunitTestFramework
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "klp-tests-" + Guid.NewGuid().ToString("N"));

    public TestEnvironment(IMessageSink messageSink) : base(messageSink)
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
