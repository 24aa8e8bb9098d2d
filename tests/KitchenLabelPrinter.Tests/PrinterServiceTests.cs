using System.Text;
using System.Text.Json;
using KitchenLabelPrinter.Models;
using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter.Tests;

public class PrinterServiceTests
{
    /// <summary>
    /// The second item has no quantity yet is expected as "1x". The note consumo_local "viagem" is
    /// expected as "PARA VIAGEM", and table "3" as "MESA 3".
    /// </summary>
    private const string LabelJson = """
        {"order_id":77,"order_number":"000123","customer_name":"João","table_identifier":"3",
         "order_notes":{"consumo_local":"viagem"},
         "items":[
           {"order_item_id":1,"product_name":"Pão de Queijo","quantity":2,
            "formatted_addons":[{"name":"Requeijão","quantity":1}]},
           {"order_item_id":2,"product_name":"Café Coado","obs":"Sem açúcar"}]}
        """;

    private static string[] Documents(string folder) =>
        Directory.GetFiles(folder).OrderBy(f => f).Select(f => Encoding.ASCII.GetString(File.ReadAllBytes(f))).ToArray();

    [Fact]
    public void PrintLabelSendsTheLabelThenTheCut()
    {
        string folder = TestEnvironment.NewPrinter("Cozinha Principal");
        var label = JsonSerializer.Deserialize<LabelGroup>(LabelJson)!;

        new PrinterService("Cozinha Principal").PrintLabel(label);

        var docs = Documents(folder);
        Assert.Equal(2, docs.Length);
        // ESC @ resets the printer at the start of each label.
        Assert.StartsWith("\x1b@", docs[0]);
        foreach (var text in new[] { "MESA 3", "PARA VIAGEM", "PEDIDO: #000123", "2x Pao de Queijo", "  + Requeijao",
                     "1x Cafe Coado", "*** OBSERVACAO ***", "Sem acucar", "CLIENTE: Joao" })
        {
            Assert.Contains(text, docs[0]);
        }
        // The table line must get its "MESA" prefix once.
        Assert.DoesNotContain("MESA MESA", docs[0]);
        // Double height in the normal font, so the channel stays centered on the 42 columns.
        Assert.Contains("\x1b!\x10" + new string(' ', 18) + "MESA 3\n", docs[0]);
        // The cut is a document of its own: GS V with function A, followed by a feed amount.
        Assert.Equal("\x1dVA\x10", docs[1]);
    }

    [Fact]
    public void PrintLabelWithoutCutSendsOneDocument()
    {
        string folder = TestEnvironment.NewPrinter("Bar");

        new PrinterService("Bar", cutPaper: false).PrintLabel(JsonSerializer.Deserialize<LabelGroup>(LabelJson)!);

        Assert.Single(Directory.GetFiles(folder));
    }

    [Fact]
    public void PrintLabelToAnUnknownPrinterThrowsWithTheOrderId()
    {
        // Assert.Throws matches the exact type, so PrintLabel must throw a plain Exception naming
        // the order and wrapping RawPrinterHelper's Win32Exception.
        var ex = Assert.Throws<Exception>(() =>
            new PrinterService("Sem Impressora").PrintLabel(new LabelGroup { OrderId = 4321 }));

        Assert.Contains("#4321", ex.Message);
        Assert.IsType<System.ComponentModel.Win32Exception>(ex.InnerException);
    }

    [Fact]
    public void ChannelNamesPrintAsTheyAre()
    {
        string folder = TestEnvironment.NewPrinter("Balcao");

        // A table identifier that is a channel name prints as is, without the "MESA" prefix that
        // "3" gets.
        new PrinterService("Balcao", cutPaper: false).PrintLabel(new LabelGroup { TableIdentifier = "BALCAO" });

        string doc = Documents(folder).Single();
        Assert.Contains("BALCAO", doc);
        Assert.DoesNotContain("MESA", doc);
    }

    [Fact]
    public void CenterPadsOnTheLeftAndLeavesLongTextAlone()
    {
        var p = new EscPosBuilder(10);
        p.Center("ABC");
        p.Center("ABCDEFGHIJKL");

        // "ABC" on 10 columns gets (10 − 3) / 2 = 3 spaces on the left and none on the right. The
        // 12-character text exceeds the width and is printed unchanged.
        Assert.Equal("   ABC\nABCDEFGHIJKL\n", Encoding.ASCII.GetString(p.Build()));
    }

    [Fact]
    public void WrapBreaksAtTheLastSpaceOrCutsAWordThatDoesNotFit()
    {
        var p = new EscPosBuilder(10);
        p.Wrap("aaa bbb ccc", 2);
        p.Wrap("abcdefghijk", 0);

        // With indent 2, "  aaa bbb" uses 9 of 10 columns, and adding " ccc" would need 13, so the
        // line breaks at the last space. The next line gets the same indent. "abcdefghijk" has no
        // space, so it is cut after 10 characters.
        Assert.Equal("  aaa bbb\n  ccc\nabcdefghij\nk\n", Encoding.ASCII.GetString(p.Build()));
    }
}
