namespace KitchenLabelPrinter.Tests;

/// <summary>
/// The one thread, with its message loop, that runs the forms under test. Mono's WinForms posts
/// async continuations to the first thread that ran it, so every form test runs here.
/// </summary>
internal static class UiThread
{
    private static readonly Control Marshaller = Start();

    private static Control Start()
    {
        Control? control = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            control = new Control();
            _ = control.Handle;
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return control!;
    }

    public static T Invoke<T>(Func<T> function) => (T)Marshaller.Invoke(function);

    public static void BeginInvoke(Action action) => Marshaller.BeginInvoke(action);

    public static IEnumerable<Control> Descendants(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
}
