// Stand-in for the restaurant's panel web server, serving only what KitchenLabelPrinter's
// ApiService calls: sign-in with a CSRF token and a PHPSESSID session cookie, the pages that prove
// a session is signed in, the unprinted production labels of a sector, and marking an item printed.
// Users and pending orders come from the JSON file named first on the command line; sessions and
// printed marks live in memory, so a restart signs every client out.
//   dotnet PanelServer.dll sample.json --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

var data = JsonNode.Parse(File.ReadAllText(args[0]))!;
var users = data["users"]!.AsArray();
var orders = data["orders"]!.AsArray();
var sessions = new ConcurrentDictionary<string, Session>();
var printed = new ConcurrentDictionary<string, bool>();

var app = WebApplication.CreateBuilder(args[1..]).Build();

Session? Current(HttpContext ctx) =>
    ctx.Request.Cookies.TryGetValue("PHPSESSID", out var id) && sessions.TryGetValue(id, out var s) ? s : null;
bool SignedIn(HttpContext ctx) => Current(ctx)?.SignedIn == true;
static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
static string ItemKey(int orderId, int? orderItemId, int? tableItemId) => $"{orderId}:{orderItemId}:{tableItemId}";
IResult Unauthorized() => Results.Json(new { success = false, error = "unauthorized" }, statusCode: 401);

app.MapGet("/login", (HttpContext ctx) =>
{
    var session = Current(ctx);
    if (session == null)
    {
        var id = NewToken();
        session = sessions[id] = new Session(NewToken());
        ctx.Response.Cookies.Append("PHPSESSID", id, new CookieOptions { Path = "/", HttpOnly = true });
    }
    return Results.Content(
        "<html><body><form method=\"post\" action=\"/login-submit\">" +
        $"<input type=\"hidden\" name=\"csrf_token\" value=\"{session.CsrfToken}\">" +
        "<input name=\"email\"><input name=\"password\" type=\"password\"><button>Entrar</button>" +
        "</form></body></html>", "text/html");
});

app.MapPost("/login-submit", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var session = Current(ctx);
    bool known = users.Any(u => (string?)u!["email"] == form["email"].ToString() &&
                                (string?)u["password"] == form["password"].ToString());
    if (session == null || session.CsrfToken != form["csrf_token"].ToString() || !known)
    {
        return Results.Redirect("/login?error=invalid_credentials");
    }
    session.SignedIn = true;
    return Results.Redirect("/tenant/dashboard");
});

foreach (var page in new[] { "/tenant/dashboard", "/tenant/orders" })
{
    app.MapGet(page, (HttpContext ctx) => SignedIn(ctx)
        ? Results.Content("<html><body><h1>Gestao de Pedidos</h1></body></html>", "text/html")
        : Results.Redirect("/login"));
}

app.MapGet("/api/kitchen/production-labels", (HttpContext ctx, string? sector) =>
{
    if (!SignedIn(ctx)) return Unauthorized();
    var labels = new JsonArray();
    foreach (var order in orders)
    {
        var items = new JsonArray();
        foreach (var item in order!["items"]!.AsArray())
        {
            bool inSector = string.IsNullOrEmpty(sector) || (string?)item!["sector"] == sector;
            if (inSector && !printed.ContainsKey(ItemKey((int)order["order_id"]!, (int?)item!["order_item_id"], (int?)item["table_item_id"])))
            {
                var copy = item.DeepClone().AsObject();
                copy.Remove("sector");
                items.Add(copy);
            }
        }
        if (items.Count > 0)
        {
            var label = order.DeepClone().AsObject();
            label["items"] = items;
            labels.Add(label);
        }
    }
    return Results.Json(new { success = true, count = labels.Count, labels });
});

app.MapPost("/api/kitchen/mark-label-printed", (HttpContext ctx, MarkLabelPrinted mark) =>
{
    if (!SignedIn(ctx)) return Unauthorized();
    printed[ItemKey(mark.order_id, mark.order_item_id, mark.table_item_id)] = true;
    return Results.Json(new { success = true });
});

app.Run();

class Session(string csrfToken)
{
    public string CsrfToken { get; } = csrfToken;
    public bool SignedIn { get; set; }
}

record MarkLabelPrinted(int order_id, int? order_item_id, int? table_item_id);
