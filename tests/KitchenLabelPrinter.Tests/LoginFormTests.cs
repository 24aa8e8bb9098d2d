using KitchenLabelPrinter.Forms;
using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter.Tests;

[Collection("AppConfig")]
public class LoginFormTests : IClassFixture<PanelServer>
{
    private readonly PanelServer _server;

    public LoginFormTests(PanelServer server)
    {
        _server = server;
    }

    /// <summary>
    /// Shows the login dialog as Program does, with the program's default server behind the
    /// ApiService; once shown, fills SERVIDOR, E-MAIL and SENHA and presses ENTRAR. Returns the
    /// dialog's result and, if it is still open once ENTRAR is enabled again, its labels' texts.
    /// </summary>
    private (DialogResult Result, string[] Texts) SignIn(string email, string password)
    {
        // A known default lets the tests tell whether the typed server replaced it; the
        // empty-email test expects it unchanged.
        AppConfig.ServerUrl = "https://fenrovan.tech";
        var done = new TaskCompletionSource<(DialogResult, string[])>();
        // BeginInvoke rather than Invoke, so the test thread can give up after 30 s instead of
        // waiting forever on a dialog that never closes.
        UiThread.BeginInvoke(() =>
        {
            using var form = new LoginForm(new ApiService(AppConfig.ServerUrl));
            string[] texts = [];
            var enter = UiThread.Descendants(form).OfType<Button>().Single(b => b.Text == "ENTRAR");
            // Ticks every 100 ms after ENTRAR is pressed. While the button is disabled it waits.
            // Once the button is enabled with the dialog still open, it records the labels and
            // closes the form. If the button is never disabled, the first tick closes it.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                if (!enter.Enabled) return;
                timer.Stop();
                texts = UiThread.Descendants(form).OfType<Label>().Select(l => l.Text).ToArray();
                // Closing a modal dialog without a set DialogResult gives Cancel, which the
                // empty-email test expects.
                form.Close();
            };
            form.Shown += (s, e) =>
            {
                var boxes = UiThread.Descendants(form).OfType<TextBox>().ToArray();
                // The boxes are taken by control order: server, e-mail, then password. The slash
                // is appended so the saved URL can be compared exactly.
                boxes[0].Text = _server.Url + "/";
                boxes[1].Text = email;
                boxes[2].Text = password;
                enter.PerformClick();
                timer.Start();
            };
            var result = form.ShowDialog();
            // Stopped again because a successful sign-in closes the dialog before any tick stops
            // the timer.
            timer.Stop();
            done.SetResult((result, texts));
        });
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "timed out");
        return done.Task.Result;
    }

    [Fact]
    public void SigningInThroughTheServerBoxEndsTheDialogWithOk()
    {
        Assert.Equal(DialogResult.OK, SignIn(PanelServer.Email, PanelServer.Password).Result);
        // The typed URL is kept in memory and also written to the settings file, since blanking
        // and reloading brings it back.
        Assert.Equal(_server.Url + "/", AppConfig.ServerUrl);
        AppConfig.ServerUrl = "";
        AppConfig.Load();
        Assert.Equal(_server.Url + "/", AppConfig.ServerUrl);
    }

    [Fact]
    public void AnEmptyEmailAsksForBothAndSendsNothing()
    {
        var (result, texts) = SignIn("", PanelServer.Password);

        Assert.Equal(DialogResult.Cancel, result);
        Assert.Contains("Preencha e-mail e senha.", texts);
        // The default URL is untouched, so the typed server was not stored when the fields were
        // incomplete.
        Assert.Equal("https://fenrovan.tech", AppConfig.ServerUrl);
    }
}
