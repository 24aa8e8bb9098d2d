/*
 * Checks that AppConfig round-trips through config.json under LocalApplicationData, how Load
 * treats zero values, and that SettingsForm fits out-of-range stored values into its NumericUpDown
 * fields. AppConfig is static, so these tests share the "AppConfig" collection with the form
 * tests, and xUnit runs that collection's tests one at a time.
 */
using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter.Tests;

[Collection("AppConfig")]
public class AppConfigTests
{
    private static readonly string ConfigPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KitchenLabelPrinter", "config.json");

    [Fact]
    public void SavedSettingsComeBackFromLoad()
    {
        // Guards that the path lies under TestEnvironment's temporary root, so Save never writes
        // over the user's own settings.
        Assert.StartsWith(TestEnvironment.Root, ConfigPath);
        AppConfig.ServerUrl = "http://127.0.0.1:5999";
        AppConfig.PrinterName = "COZINHA";
        AppConfig.PollIntervalSeconds = 15;
        AppConfig.Sector = "bar";
        AppConfig.CutPaper = false;
        AppConfig.Save();

        // Every value is overwritten before Load, so each assertion below can only pass if the
        // value came back from the file.
        AppConfig.ServerUrl = AppConfig.PrinterName = AppConfig.Sector = "";
        AppConfig.PollIntervalSeconds = 1;
        AppConfig.CutPaper = true;
        AppConfig.Load();

        Assert.Equal("http://127.0.0.1:5999", AppConfig.ServerUrl);
        Assert.Equal("COZINHA", AppConfig.PrinterName);
        Assert.Equal(15, AppConfig.PollIntervalSeconds);
        Assert.Equal("bar", AppConfig.Sector);
        Assert.False(AppConfig.CutPaper);
    }

    [Fact]
    public void LoadKeepsDefaultsForZeroIntervalAndPaperWidth()
    {
        AppConfig.PollIntervalSeconds = 8;
        AppConfig.PaperWidth = 42;
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        // All three values are zero. Interval and paper width are expected to keep their previous
        // values, while FooterLines is expected to take the stored 0.
        File.WriteAllText(ConfigPath, "{\"PollIntervalSeconds\":0,\"PaperWidth\":0,\"FooterLines\":0}");

        AppConfig.Load();

        Assert.Equal(8, AppConfig.PollIntervalSeconds);
        Assert.Equal(42, AppConfig.PaperWidth);
        Assert.Equal(0, AppConfig.FooterLines);
    }

    [Fact]
    public void SettingsOpenWithStoredValuesOutsideTheFieldsRanges()
    {
        AppConfig.PollIntervalSeconds = 2;
        AppConfig.PaperWidth = 100;
        AppConfig.FooterLines = 20;

        var values = UiThread.Invoke(() =>
        {
            using var form = new Forms.SettingsForm();
            return UiThread.Descendants(form).OfType<NumericUpDown>().Select(n => n.Value).ToArray();
        });

        Assert.Equal(new decimal[] { 3, 80, 15 }, values);
    }
}
