using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter.Tests;

public class ApiServiceTests : IClassFixture<PanelServer>
{
    private readonly PanelServer _server;

    public ApiServiceTests(PanelServer server)
    {
        _server = server;
    }

    private async Task<ApiService> SignedInAsync()
    {
        // Given the URL with a trailing slash, while the other tests pass it without, so both
        // forms are exercised.
        var api = new ApiService(_server.Url + "/");
        Assert.Equal((true, "Login realizado com sucesso!"), await api.LoginAsync(PanelServer.Email, PanelServer.Password));
        return api;
    }

    [Fact]
    public async Task LoginWithAWrongPasswordIsRefused()
    {
        var (success, message) = await new ApiService(_server.Url).LoginAsync(PanelServer.Email, "errada");

        Assert.False(success);
        Assert.Equal("E-mail ou senha invalidos.", message);
    }

    [Fact]
    public async Task PollReturnsOnlyTheSectorsItems()
    {
        var api = await SignedInAsync();

        var bar = await api.PollProductionLabelsAsync("bar");

        Assert.True(bar.Success);
        Assert.Equal(new[] { "Caipirinha de Limão", "Suco de Laranja" },
            bar.Labels.SelectMany(l => l.Items).Select(i => i.ProductName));
        var both = (await api.PollProductionLabelsAsync("both")).Labels.SelectMany(l => l.Items).Select(i => i.ProductName);
        Assert.Contains("Pão de Queijo", both);
        Assert.Contains("Caipirinha de Limão", both);
    }

    [Fact]
    public async Task AnItemMarkedPrintedLeavesTheNextPoll()
    {
        var api = await SignedInAsync();
        // Single() requires order 102 to have exactly one kitchen item. Marking it removes the
        // whole label, while order 101 must still be listed. The mark stays in the fixture's
        // server for the rest of the class.
        var label = (await api.PollProductionLabelsAsync("kitchen")).Labels.Single(l => l.OrderId == 102);
        var item = label.Items.Single();

        await api.MarkLabelAsPrintedAsync(label.OrderId, item.OrderItemId, item.TableItemId);

        var after = await api.PollProductionLabelsAsync("kitchen");
        Assert.DoesNotContain(after.Labels, l => l.OrderId == 102);
        Assert.Contains(after.Labels, l => l.OrderId == 101);
    }

    [Fact]
    public async Task PollWithoutASessionSaysTheSessionExpired()
    {
        var response = await new ApiService(_server.Url).PollProductionLabelsAsync("kitchen");

        Assert.False(response.Success);
        Assert.Equal("Sessão expirada. Faça login novamente.", response.Error);
    }
}
