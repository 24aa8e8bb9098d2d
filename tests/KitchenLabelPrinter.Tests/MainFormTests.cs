using System.Diagnostics;
using KitchenLabelPrinter.Forms;
using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter.Tests;

[Collection("AppConfig")]
public class MainFormTests : IClassFixture<PanelServer>
{
    private readonly PanelServer _server;

    public MainFormTests(PanelServer server)
    {
        _server = server;
    }

    /// <summary>
    /// Rechecks the condition every 100 ms and fails the test after 30 s.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
            Thread.Sleep(100);
        }
    }

    /// <summary>Signs in to the stand-in and shows the main window on the UI thread, as Program does.</summary>
    private async Task<(ApiService, MainForm)> SignInAndShowMainForm()
    {
        var api = new ApiService(_server.Url);
        Assert.True((await api.LoginAsync(PanelServer.Email, PanelServer.Password)).Success);
        return (api, UiThread.Invoke(() =>
        {
            var main = new MainForm(api);
            main.Show();
            return main;
        }));
    }

    [Fact]
    public async Task PollListsThenPrintsAndMarksTheSectorsLabels()
    {
        string folder = TestEnvironment.NewPrinter("Expedicao");
        AppConfig.PrinterName = "Expedicao";
        AppConfig.Sector = "kitchen";
        AppConfig.PollIntervalSeconds = 1;
        AppConfig.PaperWidth = 42;
        AppConfig.CutPaper = true;
        AppConfig.SoundEnabled = false;
        AppConfig.PrintAutomatically = false;
        var (api, form) = await SignInAndShowMainForm();
        var started = Stopwatch.StartNew();
        // Reads the first-column text of each ListView row on the UI thread; orders appear as "#"
        // plus the padded order number.
        string[] Rows() => UiThread.Invoke(() =>
            UiThread.Descendants(form).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());

        // With automatic printing off the labels are listed, but neither printed nor marked.
        WaitFor(() => Rows().Contains("#000101") && Rows().Contains("#000102"));
        // Past the startup poll, only the timer's polls run, one at a time.
        Thread.Sleep(Math.Max(0, 4000 - (int)started.ElapsedMilliseconds));
        // An empty folder shows that nothing was printed during about four 1-second timer polls
        // with automatic printing off.
        Assert.Empty(Directory.GetFiles(folder));
        // Both kitchen labels are still unmarked on the server, so listing them did not mark them.
        Assert.Equal(2, (await api.PollProductionLabelsAsync("kitchen")).Labels.Count);

        // Changed while the form is running; the rest of the test relies on later polls reading
        // the new value.
        AppConfig.PrintAutomatically = true;
        // Zero kitchen labels on the server means each one has been marked printed.
        WaitFor(() => api.PollProductionLabelsAsync("kitchen").Result.Labels.Count == 0);
        // Gives further polls time to run, so a label printed twice would raise the document count
        // below.
        Thread.Sleep(1500);
        UiThread.Invoke(() =>
        {
            form.Close();
            return true;
        });

        var documents = Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText).ToArray();
        // Two labels, each sent as a label document plus a separate cut document because CutPaper
        // is on: 2 × 2 = 4.
        Assert.Equal(4, documents.Length);
        Assert.Contains(documents, d => d.Contains("PEDIDO: #000101") && d.Contains("2x Pao de Queijo"));
        Assert.Contains(documents, d => d.Contains("PEDIDO: #000102") && d.Contains("1x X-Burguer") && !d.Contains("Suco"));
        // Marks are per item, so order 101's bar item is still pending after its kitchen item was
        // printed.
        Assert.Equal(1, (await api.PollProductionLabelsAsync("bar")).Labels.Count(l => l.OrderId == 101));
    }

    [Fact]
    public async Task TheStartupPollRunsOnTheFormsThread()
    {
        // Makes WinForms throw when a control is touched from another thread, so a poll that
        // finished off the form's thread could not fill the list.
        Control.CheckForIllegalCrossThreadCalls = true;
        AppConfig.Sector = "bar";
        // A 60-second interval means the timer does not tick within WaitFor's 30 s, so any row
        // must come from the startup poll.
        AppConfig.PollIntervalSeconds = 60;
        AppConfig.PrintAutomatically = false;
        var (_, form) = await SignInAndShowMainForm();

        // Within the timer's first minute only the startup poll runs; it lists the labels only if
        // it works on the form's own thread.
        WaitFor(() => UiThread.Invoke(() => UiThread.Descendants(form).OfType<ListView>().Single().Items.Count) > 0);
        UiThread.Invoke(() =>
        {
            form.Close();
            return true;
        });
    }
}
