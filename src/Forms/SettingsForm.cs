/*
 * Builds a dark, scrollable settings window, fills it from AppConfig, and writes the edited values
 * back when the user saves. Every control is stacked top-down in one FlowLayoutPanel. Full-width
 * controls and wrapping help labels are tracked in two lists, so RelayoutStretchControls can
 * resize them whenever the panel resizes or its scroll bar appears or disappears. The constructor
 * must build the controls before LoadSettings copies stored values into them. On save, a changed
 * server URL restarts the application; any other save only closes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter.Forms
{
    public class SettingsForm : Form
    {
        private TextBox txtServerUrl = null!;
        private ComboBox cmbPrinterName = null!;
        private NumericUpDown numPollInterval = null!;
        private NumericUpDown numPaperWidth = null!;
        private NumericUpDown numFooterLines = null!;
        private CheckBox chkPrintAuto = null!;
        private CheckBox chkCutPaper = null!;
        private CheckBox chkSound = null!;
        private ComboBox cmbSector = null!;
        private FlowLayoutPanel mainPanel = null!;

        // Itens que precisam ser (re)dimensionados para caber no painel com scroll.
        private readonly List<Control> _stretchControls = new();
        /// <summary>
        /// Help labels are AutoSize, so their width follows their text; only their MaximumSize is
        /// updated, which makes them wrap and grow taller instead of stretching.
        /// </summary>
        private readonly List<Label> _wrapLabels = new();

        // ========== Paleta (escura, alta legibilidade) ==========
        private readonly Color DarkBg = Color.FromArgb(13, 19, 33);
        private readonly Color FieldBg = Color.FromArgb(30, 41, 59);
        private readonly Color FieldBgFocus = Color.FromArgb(40, 53, 76);
        private readonly Color BorderSubtle = Color.FromArgb(45, 58, 82);
        private readonly Color TextWhite = Color.FromArgb(236, 240, 246);
        private readonly Color TextGray = Color.FromArgb(203, 213, 225);
        private readonly Color TextDim = Color.FromArgb(148, 163, 184);
        private readonly Color TextFaint = Color.FromArgb(100, 116, 139);
        private readonly Color Accent = Color.FromArgb(129, 140, 248);
        private readonly Color Blue = Color.FromArgb(99, 102, 241);
        private readonly Color BlueHover = Color.FromArgb(124, 127, 247);

        /// <summary>
        /// The order matters: LoadSettings writes into controls that only exist after
        /// InitializeComponent, and it looks up the stored printer in the list filled there.
        /// </summary>
        public SettingsForm()
        {
            InitializeComponent();
            LoadSettings();
        }

        private void InitializeComponent()
        {
            this.Text = "Configurações  |  FenroVan Printer";
            this.Size = new Size(520, 700);
            this.MinimumSize = new Size(360, 320);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.BackColor = DarkBg;
            this.ForeColor = TextWhite;
            this.AutoScaleMode = AutoScaleMode.Font;

            mainPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                BackColor = DarkBg,
                Padding = new Padding(28, 24, 28, 24)
            };
            this.Controls.Add(mainPanel);

            // Reflow ao redimensionar / quando a barra de rolagem aparece ou some.
            mainPanel.Resize += (s, e) => RelayoutStretchControls();

            // ======= Título (ocupa a largura disponível) =======
            var title = new Label
            {
                Text = "⚙\uFE0F  Configurações da Impressora",
                Font = new Font("Segoe UI Semibold", 13.5f, FontStyle.Bold),
                ForeColor = TextWhite,
                AutoSize = false,
                Height = 32,
                Margin = new Padding(0, 0, 0, 10)
            };
            AddStretch(title);

            AddDivider();

            // ======= Servidor =======
            AddSectionHeader("🌐", "Servidor");
            AddHelpText("Endereço do sistema FenroVan (NÃO ALTERE). Use sempre: https://pedidos.example");
            txtServerUrl = StyledTextBox("https://meudominio.example");
            AddStretch(txtServerUrl);

            // ======= Impressora =======
            AddSectionHeader("🖨\uFE0F", "Impressora");
            AddHelpText("Nome da impressora térmica no Windows. Para descobrir:\n  1. Pressione Windows + R, digite: control printers\n  2. Copie o nome exato da impressora térmica\nValores comuns: USB001, EPSON TM-T20, ELGIN i9, Generic Text");

            cmbPrinterName = new ComboBox
            {
                Font = new Font("Segoe UI", 10f),
                Height = 34,
                BackColor = FieldBg,
                ForeColor = TextWhite,
                FlatStyle = FlatStyle.Flat,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Margin = new Padding(0, 0, 0, 16)
            };
            var printers = RawPrinterHelper.GetInstalledPrinters();
            cmbPrinterName.Items.AddRange(printers.ToArray());
            if (printers.Count > 0) cmbPrinterName.SelectedIndex = 0;
            AddStretch(cmbPrinterName);

            // ======= Sector =======
            AddSectionHeader("🏭", "Setor de Produção");
            AddHelpText("Define quais etiquetas este software vai imprimir.\n  🍳 Cozinha = apenas itens marcados como Cozinha\n  🍹 Bar = apenas itens marcados como Bar\n  🔄 Ambos = imprime tudo (sem filtro)");
            cmbSector = new ComboBox
            {
                Font = new Font("Segoe UI", 10f),
                Height = 34,
                BackColor = FieldBg,
                ForeColor = TextWhite,
                FlatStyle = FlatStyle.Flat,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Margin = new Padding(0, 0, 0, 16)
            };
            cmbSector.Items.AddRange(new[] { "🍳 Cozinha", "🍹 Bar", "🔄 Ambos" });
            cmbSector.SelectedIndex = 0;
            AddStretch(cmbSector);

            // ======= Intervalo =======
            AddSectionHeader("⏱\uFE0F", "Intervalo de Verificação");
            AddHelpText("A cada quantos segundos o app busca novos pedidos aceitos.\nRecomendado: 5-10s para cozinha, 15-30s para pouca demanda.");
            numPollInterval = StyledNumeric(3, 120);
            AddRow(numPollInterval, "segundos");

            // ======= Paper Width =======
            AddSectionHeader("📄", "Largura do Papel");
            AddHelpText("Quantidade de caracteres por linha na impressora térmica.\n  32 caracteres = bobina 58mm\n  42 caracteres = bobina 80mm (mais comum)\n  56 caracteres = bobina 110mm");
            numPaperWidth = StyledNumeric(32, 80);
            AddRow(numPaperWidth, "caracteres");

            // ======= Footer lines =======
            AddSectionHeader("✂\uFE0F", "Finalização da Impressão");
            AddHelpText("Quantas linhas em branco no final do cupom para facilitar\no corte manual caso sua impressora não tenha guilhotina.");
            numFooterLines = StyledNumeric(0, 15);
            AddRow(numFooterLines, "linhas");

            // ======= Checkboxes =======
            AddSectionHeader("🔧", "Comportamento");
            chkPrintAuto = StyledCheckBox("Imprimir automaticamente ao receber pedido");
            AddStretch(chkPrintAuto);
            AddHelpText("Desmarque para apenas monitorar sem imprimir.");

            chkCutPaper = StyledCheckBox("Cortar papel após impressão (guilhotina ESC/POS)");
            AddStretch(chkCutPaper);
            AddHelpText("Só funciona com impressoras que têm guilhotina automática.");

            chkSound = StyledCheckBox("Emitir som ao receber novo pedido");
            chkSound.Margin = new Padding(0, 0, 0, 16);
            AddStretch(chkSound);

            AddDivider();

            // ======= Save =======
            var btnSave = new Button
            {
                Text = "💾  Salvar Configurações",
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                BackColor = Blue,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Height = 44,
                Cursor = Cursors.Hand,
                Margin = new Padding(0, 16, 0, 12)
            };
            btnSave.FlatAppearance.BorderSize = 0;
            btnSave.FlatAppearance.MouseOverBackColor = BlueHover;
            btnSave.Click += BtnSave_Click;
            AddStretch(btnSave);

            // ======= Help text =======
            var helpText = new Label
            {
                Text = "ℹ\uFE0F  Algumas alterações exigem reiniciar o aplicativo.",
                Font = new Font("Segoe UI", 7.5f, FontStyle.Italic),
                ForeColor = TextFaint,
                AutoSize = false,
                Height = 20,
                TextAlign = ContentAlignment.MiddleCenter
            };
            AddStretch(helpText);

            RelayoutStretchControls();
        }

        // ========== Helpers ==========

        /// <summary>Largura útil do painel (descontando a barra de rolagem quando ela aparece).</summary>
        private int ContentWidth
        {
            get
            {
                int scrollBar = mainPanel.VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0;
                // For example, with a 504-pixel client width, 56 pixels of horizontal padding and
                // a 17-pixel visible scroll bar, the result is 504 - 56 - 17 - 2 = 429.
                int w = mainPanel.ClientSize.Width - mainPanel.Padding.Horizontal - scrollBar - 2;
                // The 120-pixel floor stops controls from collapsing to zero or negative widths
                // when the window is made very narrow.
                return Math.Max(120, w);
            }
        }

        /// <summary>Adiciona um controle de altura fixa que deve esticar até a borda direita do painel.</summary>
        private void AddStretch(Control c)
        {
            // The width is correct at the moment of adding, but adding more controls can make the
            // scroll bar appear. That is why the control is also registered for later relayout.
            c.Width = ContentWidth;
            _stretchControls.Add(c);
            mainPanel.Controls.Add(c);
        }

        /// <summary>Reajusta a largura de todos os controles e labels quebráveis ao redimensionar o form.</summary>
        private void RelayoutStretchControls()
        {
            int w = ContentWidth;
            foreach (var c in _stretchControls) c.Width = w;
            // A height of 0 in MaximumSize leaves the height unlimited, so the label wraps at
            // width w and grows downward.
            foreach (var lbl in _wrapLabels) lbl.MaximumSize = new Size(w, 0);
        }

        /// <summary>Cria um textbox em tema escuro com destaque de foco.</summary>
        private TextBox StyledTextBox(string placeholder)
        {
            var tb = new TextBox
            {
                Font = new Font("Segoe UI", 10f),
                Height = 34,
                BackColor = FieldBg,
                ForeColor = TextWhite,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 0, 0, 16)
            };
            tb.Enter += (s, e) => tb.BackColor = FieldBgFocus;
            tb.Leave += (s, e) => tb.BackColor = FieldBg;
            return tb;
        }

        /// <summary>
        /// No margin is set here, because AddRow wraps the numeric field in a row panel that
        /// supplies the spacing.
        /// </summary>
        private NumericUpDown StyledNumeric(int min, int max)
        {
            var nu = new NumericUpDown
            {
                Font = new Font("Segoe UI", 10f),
                Size = new Size(100, 34),
                Minimum = min,
                Maximum = max,
                BackColor = FieldBg,
                ForeColor = TextWhite,
                BorderStyle = BorderStyle.FixedSingle
            };
            nu.Enter += (s, e) => nu.BackColor = FieldBgFocus;
            nu.Leave += (s, e) => nu.BackColor = FieldBg;
            return nu;
        }

        private CheckBox StyledCheckBox(string text)
        {
            // The checkbox height is fixed at 22; its width comes from AddStretch and the relayout
            // pass.
            return new CheckBox
            {
                Text = text,
                Font = new Font("Segoe UI", 9f),
                Height = 22,
                ForeColor = TextGray,
                Cursor = Cursors.Hand,
                Margin = new Padding(0, 0, 0, 6)
            };
        }

        private void AddSectionHeader(string icon, string text)
        {
            var lbl = new Label
            {
                Text = $"{icon}  {text.ToUpper()}",
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = Accent,
                AutoSize = false,
                Height = 20,
                Margin = new Padding(0, 12, 0, 4)
            };
            AddStretch(lbl);
        }

        /// <summary>Texto de ajuda multi-linha que quebra dentro da largura do painel.</summary>
        private void AddHelpText(string text)
        {
            var hint = new Label
            {
                Text = text,
                Font = new Font("Segoe UI", 7.5f, FontStyle.Regular),
                ForeColor = TextDim,
                AutoSize = true,
                MaximumSize = new Size(ContentWidth, 0),
                Margin = new Padding(0, 0, 0, 8)
            };
            // The label is not added to _stretchControls, so its width is never forced, only
            // capped.
            _wrapLabels.Add(hint);
            mainPanel.Controls.Add(hint);
        }

        private void AddRow(NumericUpDown numeric, string suffixText)
        {
            var row = new Panel { AutoSize = true, Margin = new Padding(0, 0, 0, 12) };
            numeric.Location = new Point(0, 0);
            row.Controls.Add(numeric);

            // The suffix label sits 12 pixels to the right of the numeric field and 8 pixels
            // lower.
            var lbl = new Label
            {
                Text = suffixText,
                Font = new Font("Segoe UI", 9f),
                ForeColor = TextDim,
                AutoSize = true,
                Location = new Point(numeric.Width + 12, 8)
            };
            row.Controls.Add(lbl);

            // The row is sized by hand from its two children. For example, 100 + 12 + a 60-pixel
            // label gives 172 pixels wide, and the height matches the numeric field.
            row.Size = new Size(numeric.Width + 12 + lbl.PreferredWidth, numeric.Height);
            mainPanel.Controls.Add(row);
        }

        private void AddDivider()
        {
            var divider = new Panel
            {
                Height = 1,
                BackColor = BorderSubtle,
                Margin = new Padding(0, 8, 0, 16)
            };
            AddStretch(divider);
        }

        private void LoadSettings()
        {
            txtServerUrl.Text = AppConfig.ServerUrl;
            // If the stored name is empty or is not among the installed printers, the first
            // printer selected during setup stays selected. With no printers installed, nothing is
            // selected.
            if (!string.IsNullOrEmpty(AppConfig.PrinterName))
            {
                int idx = cmbPrinterName.FindStringExact(AppConfig.PrinterName);
                if (idx >= 0) cmbPrinterName.SelectedIndex = idx;
            }
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so a
            // stored value out of range is shown at the nearest limit, e.g. a poll interval of 2 as 3.
            numPollInterval.Value = Math.Max(numPollInterval.Minimum, Math.Min(numPollInterval.Maximum, AppConfig.PollIntervalSeconds));
            numPaperWidth.Value = Math.Max(numPaperWidth.Minimum, Math.Min(numPaperWidth.Maximum, AppConfig.PaperWidth));
            numFooterLines.Value = Math.Max(numFooterLines.Minimum, Math.Min(numFooterLines.Maximum, AppConfig.FooterLines));
            chkPrintAuto.Checked = AppConfig.PrintAutomatically;
            chkCutPaper.Checked = AppConfig.CutPaper;
            chkSound.Checked = AppConfig.SoundEnabled;
            // Any sector text other than "bar" or "both", including null or unknown values, shows
            // as the first item.
            cmbSector.SelectedIndex = AppConfig.Sector switch
            {
                "bar" => 1,
                "both" => 2,
                _ => 0
            };
        }

        private void BtnSave_Click(object? sender, EventArgs e)
        {
            // The URL is captured before it is overwritten, so the later comparison can detect a
            // change.
            string oldUrl = AppConfig.ServerUrl;
            AppConfig.ServerUrl = txtServerUrl.Text.Trim();
            // With no printer selected, for example when none is installed, "USB001" is stored.
            AppConfig.PrinterName = cmbPrinterName.SelectedItem?.ToString() ?? "USB001";
            AppConfig.PollIntervalSeconds = (int)numPollInterval.Value;
            AppConfig.PaperWidth = (int)numPaperWidth.Value;
            AppConfig.FooterLines = (int)numFooterLines.Value;
            AppConfig.PrintAutomatically = chkPrintAuto.Checked;
            AppConfig.CutPaper = chkCutPaper.Checked;
            AppConfig.SoundEnabled = chkSound.Checked;
            // This is the inverse of the mapping in LoadSettings. Both rely on the item order
            // Cozinha, Bar, Ambos set when the combo box is built.
            AppConfig.Sector = cmbSector.SelectedIndex switch
            {
                1 => "bar",
                2 => "both",
                _ => "kitchen"
            };
            // Save runs before either branch, so the values are handed to AppConfig.Save whether
            // the application restarts or the form just closes.
            AppConfig.Save();

            // The URL is compared after trimming, so a URL that differs only by surrounding spaces
            // does not trigger a restart.
            if (oldUrl != AppConfig.ServerUrl)
            {
                MessageBox.Show("A URL do servidor foi alterada. O aplicativo será reiniciado.", "Reinicialização", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Application.Restart shuts down the running application and starts a new
                // instance, so this branch does not close the form itself.
                Application.Restart();
            }
            else
            {
                MessageBox.Show("Configurações aplicadas com sucesso!", "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Close();
            }
        }
    }
}
