/*
 * Turns one LabelGroup into a production label: PrintLabel lays out the channel, order number,
 * items with addons and observations, and a short footer through an EscPosBuilder. It then sends
 * the bytes to the named printer with RawPrinterHelper. When cutting is enabled, the cut command
 * follows as a second, separate send. Printer name, paper width, footer feed and cut setting are
 * fixed at construction. Any failure is rethrown wrapped with the order id, keeping the original
 * as the inner exception.
 */
using KitchenLabelPrinter.Models;

namespace KitchenLabelPrinter.Services
{
    public class PrinterService
    {
        private readonly string _printerName;
        private readonly int _paperWidth;
        private readonly int _footerLines;
        private readonly bool _cutPaper;

        // ESC/POS constants
        private const byte ESC = 0x1B;
        private const byte GS = 0x1D;

        public PrinterService(string printerName, int paperWidth = 42, int footerLines = 5, bool cutPaper = true)
        {
            _printerName = printerName;
            _paperWidth = paperWidth;
            _footerLines = footerLines;
            _cutPaper = cutPaper;
        }

        /// <summary>
        /// Sanitiza texto removendo acentos para compatibilidade com impressoras.
        /// </summary>
        private static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            var sb = new System.Text.StringBuilder();
            // Keeps ASCII and 192 to 255 only; code points 128 to 191 and anything above 255 are
            // dropped, and accented Latin letters map to the plain letter, e.g. São João becomes
            // Sao Joao. Other kept characters such as Ø pass through unchanged.
            foreach (var c in text)
            {
                // Mantém apenas ASCII e caracteres entre 192-255
                if (c < 128 || c >= 192)
                {
                    if (!char.IsSurrogate(c))
                    {
                        // Substitui letras acentuadas pela letra simples
                        if (c <= 255)
                        {
                            sb.Append(c switch
                            {
                                'à' or 'á' or 'â' or 'ã' or 'ä' => 'a',
                                'À' or 'Á' or 'Â' or 'Ã' or 'Ä' => 'A',
                                'è' or 'é' or 'ê' or 'ë' => 'e',
                                'È' or 'É' or 'Ê' or 'Ë' => 'E',
                                'ì' or 'í' or 'î' or 'ï' => 'i',
                                'Ì' or 'Í' or 'Î' or 'Ï' => 'I',
                                'ò' or 'ó' or 'ô' or 'õ' or 'ö' => 'o',
                                'Ò' or 'Ó' or 'Ô' or 'Õ' or 'Ö' => 'O',
                                'ù' or 'ú' or 'û' or 'ü' => 'u',
                                'Ù' or 'Ú' or 'Û' or 'Ü' => 'U',
                                'ç' => 'c',
                                'Ç' => 'C',
                                'ñ' => 'n',
                                'Ñ' => 'N',
                                _ => c
                            });
                        }
                    }
                }
            }
            return sb.ToString();
        }

        public void PrintLabel(LabelGroup label)
        {
            try
            {
                var p = new EscPosBuilder(_paperWidth);

                // Init
                p.InitPrinter();

                // === CABEÇALHO ===
                p.Center("PRODUCAO / EXPEDICAO");
                p.Feed();

                // Determina tipo de canal
                string tableIdentifier = Clean(label.TableIdentifier);
                // The four fixed channel names print as they are; any other identifier is taken as
                // a table, e.g. 3 becomes MESA 3, and an empty one gives MESA with a trailing
                // space.
                string channelLabel = tableIdentifier is "DELIVERY" or "BALCAO" or "RETIRADA" or "CONDOMINIO"
                    ? tableIdentifier
                    : $"MESA {tableIdentifier}";

                // Destaque grande: MESA 3 / BALCAO / DELIVERY / CONDOMINIO
                p.BoldOn();
                p.DoubleHeightOn();
                p.Center(channelLabel);
                p.DoubleHeightOff();
                p.BoldOff();

                // Consumo na casa / Para viagem
                if (!string.IsNullOrEmpty(label.OrderNotes?.ToString()))
                {
                    try
                    {
                        // Notes are expected to be a JSON object; text that is not JSON, or a
                        // consumo_local value that is not a string, throws and is ignored, and
                        // values other than local or viagem print nothing.
                        var notesJson = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(
                            label.OrderNotes.ToString() ?? "{}");
                        if (notesJson.TryGetProperty("consumo_local", out var val))
                        {
                            string consumo = val.GetString() ?? "";
                            if (consumo == "local") p.Center("CONSUMO NO LOCAL");
                            else if (consumo == "viagem") p.Center("PARA VIAGEM");
                        }
                    }
                    catch { }
                }

                // Nr pedido
                p.Center($"PEDIDO: #{Clean(label.OrderNumber)}");
                p.Divider("=");

                // === ITENS DO PEDIDO ===
                foreach (var item in label.Items)
                {
                    // Nome do item, quantidade, e observacoes
                    p.BoldOn();
                    p.DoubleHeightOn();
                    // Quantity and name print bold at double height; the item block then ends with
                    // a dotted divider after its addons and observation.
                    p.WriteLine($"{item.Quantity}x {Clean(item.ProductName)}");
                    p.DoubleHeightOff();
                    p.BoldOff();

                    // Opcionais
                    if (item.FormattedAddons?.Count > 0)
                    {
                        // The addon list gets its own dotted divider only when it has entries; a
                        // null list skips it.
                        p.Divider(".");
                        foreach (var addon in item.FormattedAddons)
                        {
                            p.WriteLine($"  + {Clean(addon.Name)}");
                        }
                    }

                    // Observações do item
                    if (!string.IsNullOrEmpty(item.Obs))
                    {
                        p.Feed();
                        p.BoldOn();
                        p.WriteLine("*** OBSERVACAO ***");
                        p.BoldOff();
                        // The observation wraps across the full paper width with no indent.
                        p.Wrap(Clean(item.Obs), 0);
                    }

                    p.Divider(".");
                }

                // === RODAPÉ CURTO ===
                p.Feed();
                // The cleaned name is cut to its first 18 characters, so a 25-character name
                // prints only 18 of them and a shorter one prints whole.
                p.WriteLine($"CLIENTE: {Clean(label.CustomerName)[..Math.Min(Clean(label.CustomerName).Length, 18)]}");
                p.WriteLine($"EMISSAO: {DateTime.Now:dd/MM HH:mm:ss}");
                p.Divider("=");
                // Blank lines from the footerLines setting follow the last divider; 0 adds none.
                p.CutFeed(_footerLines);

                // === ENVIA PARA IMPRESSORA ===
                RawPrinterHelper.SendBytesToPrinter(_printerName, p.Build());

                // === CORTA PAPEL ===
                if (_cutPaper)
                {
                    // Runs only after the label bytes were sent, as its own job to the same
                    // printer.
                    CutPaper();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro ao imprimir etiqueta do pedido #{label.OrderId}: {ex.Message}", ex);
            }
        }

        private void CutPaper()
        {
            // Comando de corte de papel
            var cut = new byte[]
            {
                GS, (byte)'V', (byte)'A', 16  // Corte com 16 de alimentação
            };

            // GS V with 'A' selects the cut mode that feeds before cutting; the trailing 16 is the
            // feed amount passed to the printer.
            RawPrinterHelper.SendBytesToPrinter(_printerName, cut);
        }
    }
}
