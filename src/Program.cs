using System.Text;
using KitchenLabelPrinter.Forms;
using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter;

/// <summary>
/// Entry point: registers encodings, loads settings, runs the login dialog, then the main form
/// sharing the same ApiService so its session cookies carry over.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        // Register code page provider for cp850 support
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        ApplicationConfiguration.Initialize();

        // 1. Carrega configurações
        AppConfig.Load();

        // 2. Inicializa API
        var api = new ApiService(AppConfig.ServerUrl);

        // 3. Login
        using (var loginForm = new LoginForm(api))
        {
            // Closing or cancelling the login dialog ends the process before any main form exists.
            if (loginForm.ShowDialog() != DialogResult.OK)
            {
                return;
            }
        }

        // 4. Abre o MainForm
        Application.Run(new MainForm(api));
    }
}
