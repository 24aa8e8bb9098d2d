namespace KitchenLabelPrinter;

/// <summary>
/// On net48 the SDK generates no ApplicationConfiguration, so this does what the generated one does.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
