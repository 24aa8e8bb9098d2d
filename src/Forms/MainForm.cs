/*
 * A main window that polls the API on a timer for production labels for the configured sector,
 * lists each label group it receives, and can print each one and report its items back as printed.
 * The constructor builds the controls, creates the PrinterService from AppConfig and starts
 * polling. Each timer tick runs PollLabelsAsync, which passes the labels one at a time to
 * ProcessLabelAsync. Closing the settings dialog calls ReloadSettings, which rebuilds the printer
 * service and the poll interval. Minimizing hides the window to the tray, and double-clicking the
 * tray icon restores it.
 */
using KitchenLabelPrinter.Models;
using KitchenLabelPrinter.Services;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace KitchenLabelPrinter.Forms
{
    public class MainForm : Form
    {
        // ── SERVICES ───────────────────────────────────────
        private readonly ApiService _apiService;
        /// <summary>
        /// Replaced on every InitializePrinter call. It stays null, or keeps its previous instance,
        /// when the PrinterService constructor throws, so callers check it for null before
        /// printing.
        /// </summary>
        private PrinterService _printerService;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread; the _isPolling guard depends on
        /// this.
        /// </summary>
        private System.Windows.Forms.Timer _pollTimer;

        // ── UI CONTROLS ────────────────────────────────────
        private ListView lstLabels;
        private Label lblStatus;
        private Label lblConnection;
        private Label lblPrintedCount;
        private Label lblEmptyState;
        private Panel statusDot;
        private NotifyIcon trayIcon;

        // ── STATE ──────────────────────────────────────────
        private int _printedCount = 0;
        private bool _isPolling = false;

        // Evento para notificar que configurações foram atualizadas
        public event Action SettingsChanged;

        // ── CORES DO TEMA (PALETA APP FRONT END EXATA) ──────
        private readonly Color DarkBg      = Color.FromArgb(13, 19, 33);
        private readonly Color PanelBg     = Color.FromArgb(24, 33, 51);
        private readonly Color PanelBgAlt  = Color.FromArgb(19, 27, 43);
        private readonly Color CardBg      = Color.FromArgb(41, 53, 76);
        private readonly Color RowAlt      = Color.FromArgb(18, 26, 42);
        private readonly Color BorderSubtle= Color.FromArgb(37, 48, 69);
        private readonly Color TextWhite   = Color.FromArgb(226, 232, 240);
        private readonly Color TextGray    = Color.FromArgb(148, 163, 184);
        private readonly Color TextDim     = Color.FromArgb(100, 113, 135);
        private readonly Color Green       = Color.FromArgb(52, 211, 153);
        private readonly Color Red         = Color.FromArgb(248, 113, 113);
        private readonly Color Yellow      = Color.FromArgb(251, 191, 36);
        private readonly Color Blue        = Color.FromArgb(99, 102, 241);
        private readonly Color BlueHover   = Color.FromArgb(124, 127, 247);

        /// <summary>
        /// InitializeComponent must run first, because InitializePrinter writes to lblConnection
        /// and StartPolling's first poll writes to lblStatus and statusDot.
        /// </summary>
        public MainForm(ApiService apiService)
        {
            _apiService = apiService;
            InitializeComponent();
            InitializePrinter();
            StartPolling();
        }

        /// <summary>
        /// Called after the settings dialog closes, whether or not anything changed. It re-reads
        /// the config, rebuilds the printer service from it, and applies the new poll interval to
        /// the running timer.
        /// </summary>
        public void ReloadSettings()
        {
            AppConfig.Load();
            InitializePrinter();
            
            if (_pollTimer != null)
            {
                // Converts seconds to the timer's milliseconds, so a setting of 5 becomes 5000.
                // Windows Forms timers reject an Interval below 1, so the setting must be at least
                // 1.
                _pollTimer.Interval = AppConfig.PollIntervalSeconds * 1000;
            }

            // Se o som acabou de ser desativado, emite um "beep" confirmando a ação
            if (!AppConfig.SoundEnabled)
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }

        private void InitializePrinter()
        {
            try
            {
                string printerName = AppConfig.PrinterName;
                // A null or empty configured printer name falls back to a fixed default device
                // name.
                if (string.IsNullOrEmpty(printerName)) printerName = "USB001";
                // Any exception from the constructor lands in the catch below. The connection line
                // then shows the error text in red, and the previous _printerService is left in
                // place.
                _printerService = new PrinterService(printerName, AppConfig.PaperWidth, AppConfig.FooterLines, AppConfig.CutPaper);
                lblConnection.Text = $"●  Conectado   ·   Impressora: {printerName}";
                lblConnection.ForeColor = Green;
            }
            catch (Exception ex)
            {
                lblConnection.Text = $"●  Erro: {ex.Message}";
                lblConnection.ForeColor = Red;
            }
        }

        /// <summary>
        /// Builds the header with title, connection line, status dot, status text and the test,
        /// settings and quit buttons; a center panel that holds the label list and the empty-state
        /// label on top of each other; and a footer with the printed counter and a clear link. The
        /// center panel is not docked; it is sized to the client area minus the 74-pixel header and
        /// 42-pixel footer and anchored on all sides. Resizing stretches the last column to fill
        /// the list, with at least 100 pixels. The button group is placed against the right edge
        /// only once the form is shown, when the header's final width is known.
        /// </summary>
        private void InitializeComponent()
        {
            // Form
                    Text            = "FenroVan Printer KDS | Etiquetas de Producao";
            Size            = new Size(820, 560);
            StartPosition   = FormStartPosition.CenterScreen;
            MinimumSize     = new Size(640, 420);
            BackColor       = DarkBg; // Fundo igual ao DarkBg do App
            ForeColor       = TextWhite;
            Font            = new Font("Segoe UI", 9f);
            this.Icon       = new System.Drawing.Icon("icone.ico");

            // ── TOP PANEL (Header — PanelBg) ────────────────────────
            var topPanel = new Panel
            {
                Dock      = DockStyle.Top,
                Height    = 74,
                BackColor = PanelBg,
                Padding   = new Padding(16, 10, 16, 10)
            };
            topPanel.Paint += (s, e) => DrawBottomBorder(e.Graphics, topPanel, BorderSubtle);

            // Title
            var lblTitle = new Label
            {
                Text      = "FenroVan Printer KDS",
                Font      = new Font("Segoe UI Semibold", 16f, FontStyle.Bold),
                ForeColor = TextWhite,
                Location  = new Point(16, 10),
                AutoSize  = true
            };

            // Badge v1.0
            var lblBadge = new Label
            {
                Text      = "v1.0",
                Font      = new Font("Segoe UI", 7.5f, FontStyle.Bold),
                ForeColor = TextGray,
                AutoSize  = true,
                BackColor = CardBg,
                Padding   = new Padding(6, 2, 6, 2),
                Location  = new Point(lblTitle.Right + 10, 17)
            };

            // Status dot
            lblConnection = new Label
            {
                Text      = "●  Conectando...",
                Font      = new Font("Segoe UI", 8f),
                ForeColor = TextGray,
                Location  = new Point(17, 46),
                AutoSize  = true
            };

            statusDot = new Panel
            {
                Size      = new Size(8, 8),
                Location  = new Point(310, 50),
                BackColor = Yellow
            };
            RoundControl(statusDot, 8);

            lblStatus = new Label
            {
                Text      = "Aguardando etiquetas...",
                Font      = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = Yellow,
                Location  = new Point(324, 46),
                AutoSize  = true
            };

            // ── HEADER BUTTONS (direita) ───────────────────────
            var btnPanel = new Panel
            {
                Size      = new Size(190, 42),
                BackColor = Color.Transparent,
                Anchor    = AnchorStyles.Right
            };

            var btnTest = CreateHeaderButton("🖨  Teste", 62);
            btnTest.Location = new Point(0, 6);
            btnTest.Click += BtnTestPrint_Click;
            new ToolTip().SetToolTip(btnTest, "Envia uma etiqueta de teste para a impressora configurada");


            var btnSettings = CreateHeaderButton("⚙  Config.", 72);
            btnSettings.Location = new Point(66, 6);
            btnSettings.Click += (s, e) => {
                using var settingsForm = new SettingsForm();
                settingsForm.FormClosed += (s2, e2) => ReloadSettings();
                settingsForm.ShowDialog();
            };

            var btnQuit = CreateHeaderButton("⏻  Sair", 54);
            btnQuit.ForeColor = Red;
            btnQuit.Location = new Point(142, 6);
            btnQuit.Click += (s, e) => {
                _pollTimer?.Stop();
                trayIcon?.Dispose();
                Application.Exit();
            };

            btnPanel.Controls.AddRange(new Control[] { btnTest, btnSettings, btnQuit });
            topPanel.Controls.AddRange(new Control[] { lblTitle, lblBadge, lblConnection, statusDot, lblStatus, btnPanel });

            // ── CENTER PANEL (Painel principal — NÃO DOCK para nao sobrepor os outros) ──
            var centerPanel = new Panel
            {
                Location  = new Point(0, 74),
                Size      = new Size(ClientSize.Width, ClientSize.Height - 74 - 42),
                Anchor    = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                BackColor = DarkBg,
                Padding   = new Padding(16, 12, 16, 0)
            };

            // Lista de etiquetas — OwnerDraw ativado para forçar cores
            lstLabels = new ListView
            {
                View              = View.Details,
                FullRowSelect     = true,
                GridLines         = false,
                Font              = new Font("Segoe UI", 9.5f),
                BackColor         = DarkBg,
                ForeColor         = TextWhite,
                BorderStyle       = BorderStyle.None,
                OwnerDraw         = true,
                HeaderStyle       = ColumnHeaderStyle.Nonclickable,
                Dock              = DockStyle.Fill
            };
            lstLabels.DrawColumnHeader += (s, e) => {
                using var hdrBrush = new SolidBrush(PanelBgAlt);
                using var hdrFont = new Font("Segoe UI", 8.5f, FontStyle.Bold);
                e.Graphics.FillRectangle(hdrBrush, e.Bounds);
                TextRenderer.DrawText(e.Graphics, e.Header.Text,
                    hdrFont,
                    new Rectangle(e.Bounds.X + 8, e.Bounds.Y, e.Bounds.Width - 8, e.Bounds.Height),
                    TextGray, TextFormatFlags.VerticalCenter);
            };

            lstLabels.DrawItem += (s, e) => { e.DrawDefault = true; };
            lstLabels.DrawSubItem += (s, e) => { e.DrawDefault = true; };

            lstLabels.Columns.Add("Pedido", 70, HorizontalAlignment.Left);
            lstLabels.Columns.Add("Mesa/Canal", 120, HorizontalAlignment.Left);
            lstLabels.Columns.Add("Cliente", 170, HorizontalAlignment.Left);
            lstLabels.Columns.Add("Itens", 50, HorizontalAlignment.Left);
            lstLabels.Columns.Add("Produtos", 200, HorizontalAlignment.Left);
            lstLabels.Columns.Add("Impresso em", 130, HorizontalAlignment.Left);

            // Estado vazio
            lblEmptyState = new Label
            {
                Text      = "🏷\uFE0F   Nenhuma etiqueta impressa nesta sessão ainda.",
                Font      = new Font("Segoe UI", 11f),
                ForeColor = TextDim,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock      = DockStyle.Fill,
                Visible   = true
            };

            centerPanel.Controls.Add(lstLabels);
            centerPanel.Controls.Add(lblEmptyState);

            // ── BOTTOM PANEL (PanelBg) ──────────────────────────
            var bottomPanel = new Panel
            {
                Dock      = DockStyle.Bottom,
                Height    = 42,
                BackColor = PanelBg,
                Padding   = new Padding(16, 8, 16, 8)
            };
            bottomPanel.Paint += (s, e) => DrawTopBorder(e.Graphics, bottomPanel, BorderSubtle);

            lblPrintedCount = new Label
            {
                Text      = "🖨  0 etiquetas impressas nesta sessão",
                Font      = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = TextGray,
                Location  = new Point(16, 12),
                AutoSize  = true
            };

            var lblClear = new Label
            {
                Text      = "🗑  Limpar lista",
                Font      = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = Blue,
                Location  = new Point(bottomPanel.Width - 130, 11),
                AutoSize  = true,
                Cursor    = Cursors.Hand,
                Anchor    = AnchorStyles.Right
            };
            lblClear.MouseEnter += (s, e) => lblClear.ForeColor = BlueHover;
            lblClear.MouseLeave += (s, e) => lblClear.ForeColor = Blue;
            lblClear.Click += (s, e) => { lstLabels.Items.Clear(); lblEmptyState.Visible = true; };

            bottomPanel.Controls.AddRange(new Control[] { lblPrintedCount, lblClear });

            // ── MONTAR FORM ────────────────────────────────────
            Controls.Add(centerPanel);
            Controls.Add(bottomPanel);
            Controls.Add(topPanel);

            // Retorna o header para o topo apos os dock serem resolvidos
            topPanel.BringToFront();

            // Tray e eventos da janela
            FormClosing += MainForm_FormClosing;

            trayIcon = new NotifyIcon
            {
                Text = "FenroVan PrinterKDS - Monitorando",
                Icon = new System.Drawing.Icon("icone.ico"),
                Visible = true
            };
            trayIcon.DoubleClick += (s, e) => { this.Show(); this.WindowState = FormWindowState.Normal; };

            this.Resize += (s, e) =>
            {
                if (this.WindowState == FormWindowState.Minimized)
                {
                    this.Hide();
                    trayIcon?.ShowBalloonTip(3000, "FenroVan Label Printer", "Executando em segundo plano.", ToolTipIcon.Info);
                }
                
                // Ajuste elástico da última coluna — mínimo 100px
                if (lstLabels != null && lstLabels.Columns.Count == 6)
                {
                    int totalWidth = lstLabels.ClientSize.Width;
                    int otherColsWidth = 0;
                    for (int i = 0; i < 5; i++) otherColsWidth += lstLabels.Columns[i].Width;
                    
                    int minCol = Math.Max(100, totalWidth - otherColsWidth - 4);
                    lstLabels.Columns[5].Width = minCol;
                }
            };

            this.Shown += (s, e) =>
            {
                btnPanel.Location = new Point(topPanel.ClientSize.Width - btnPanel.Width - 16, 16);
            };
        }

        private Button CreateHeaderButton(string text, int width)
        {
            // Buttons are flat, borderless and 30 pixels high; only the width varies per caller.
            var btn = new Button
            {
                Text = text,
                Font = new Font("Segoe UI", 8f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(width, 30),
                ForeColor = TextGray,
                BackColor = CardBg,
                Cursor = Cursors.Hand,
                FlatAppearance = { BorderSize = 0 },
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            // The hover color is CardBg raised by 16 per channel: (41, 53, 76) becomes (57, 69,
            // 92).
            btn.FlatAppearance.MouseOverBackColor = Lighten(CardBg, 16);
            return btn;
        }

        /// <summary>
        /// Each channel is clamped at 255. The three-argument FromArgb makes the result fully
        /// opaque, whatever the alpha of the input.
        /// </summary>
        private static Color Lighten(Color c, int amount) =>
            Color.FromArgb(Math.Min(255, c.R + amount), Math.Min(255, c.G + amount), Math.Min(255, c.B + amount));

        // Draws a bottom border on a control
        private static void DrawBottomBorder(Graphics g, Control c, Color color)
        {
            using var pen = new Pen(color, 1);
            // Drawn at Height - 1 so the line falls on the control's last visible pixel row.
            g.DrawLine(pen, 0, c.Height - 1, c.Width, c.Height - 1);
        }

        private static void DrawTopBorder(Graphics g, Control c, Color color)
        {
            using var pen = new Pen(color, 1);
            g.DrawLine(pen, 0, 0, c.Width, 0);
        }

        // Recorta o controle em formato circular
        private static void RoundControl(Control c, int diameter)
        {
            // The region keeps only the ellipse, so the 8x8 status dot panel shows as a circle of
            // that diameter.
            var gp = new GraphicsPath();
            gp.AddEllipse(0, 0, diameter, diameter);
            c.Region = new Region(gp);
        }

        // ── ZEBRA STRIPE (chamar manualmente após inserção) ─
        private void ApplyZebraStripes()
        {
            // Every row is recolored because inserting at index 0 shifts the parity of all older
            // rows.
            for (int i = 0; i < lstLabels.Items.Count; i++)
            {
                var item = lstLabels.Items[i];
                // Makes the subitems take the row's colors, so the whole row shares one stripe.
                item.UseItemStyleForSubItems = true;
                item.BackColor = (i % 2 == 0) ? DarkBg : RowAlt;
                item.ForeColor = TextWhite;
            }
        }

        // ── POLLING ────────────────────────────────────────
        private void StartPolling()
        {
            _pollTimer = new System.Windows.Forms.Timer { Interval = AppConfig.PollIntervalSeconds * 1000 };
            // The tick handler does not wait for the async poll to finish, so further ticks can
            // fire during a slow poll; PollLabelsAsync's guard makes those ticks return at once.
            _pollTimer.Tick += async (s, e) => await PollLabelsAsync();
            _pollTimer.Start();

            // Poll imediato ao iniciar (delay 3s para dar tempo de autenticar)
            _ = Task.Run(async () =>
            {
                await Task.Delay(3000);
                // Invoke runs PollLabelsAsync on the UI thread and returns its Task boxed as
                // object. The cast lets the pool thread await the full poll.
                await (Task)this.Invoke(new Func<Task>(PollLabelsAsync));
            });
        }

        /// <summary>
        /// Guarded by _isPolling so a timer tick that fires while an earlier poll is still awaiting
        /// the server returns at once instead of running a second poll and printing the same labels
        /// twice. The flag is a plain bool with no lock, so it only guards calls that run on the UI
        /// thread; the 3-second startup poll waits on a pool thread, then is invoked on the UI thread.
        /// </summary>
        private async Task PollLabelsAsync()
        {
            if (_isPolling) return;
            _isPolling = true;

            try
            {
                lblStatus.Text      = "Verificando...";
                lblStatus.ForeColor = Blue;
                statusDot.BackColor = Blue;

                // The sector sent with the poll is read from AppConfig on every tick, so a changed
                // setting takes effect on the next poll.
                var response = await _apiService.PollProductionLabelsAsync(AppConfig.Sector);

                // A null response is treated as the server not answering; the status turns red and
                // nothing is processed.
                if (response == null)
                {
                    lblStatus.Text      = "Sem resposta do servidor";
                    lblStatus.ForeColor = Red;
                    statusDot.BackColor = Red;
                    return;
                }

                if (!response.Success)
                {
                    // Only an error text that contains the session-expired phrase closes the app.
                    // Any other failure just shows its text in yellow, and the next tick tries
                    // again.
                    if (response.Error?.Contains("Sessão expirada") == true)
                    {
                        lblStatus.Text      = "Sessao expirada! Reinicie o app.";
                        lblStatus.ForeColor = Red;
                        statusDot.BackColor = Red;
                        MessageBox.Show("Sessao expirada. O app sera fechado.\nAbra novamente e faca login.",
                            "Sessao Expirada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Application.Exit();
                        return;
                    }

                    lblStatus.Text      = response.Error;
                    lblStatus.ForeColor = Yellow;
                    statusDot.BackColor = Yellow;
                    return;
                }

                // An empty label list counts as a healthy poll and shows green.
                if (response.Labels.Count == 0)
                {
                    lblStatus.Text      = $"Online  |  Nenhuma etiqueta pendente";
                    lblStatus.ForeColor = Green;
                    statusDot.BackColor = Green;
                    return;
                }


                // Process each label
                foreach (var label in response.Labels)
                {
                    // Labels are handled one after another, each fully printed and marked before
                    // the next starts. Any exception is swallowed so one bad label does not stop
                    // the rest.
                    try { await ProcessLabelAsync(label); }
                    catch (Exception) { /* errors already shown via MessageBox inside */ }
                }

                // Reports how many labels arrived, including ones whose processing failed.
                lblStatus.Text      = $"{response.Labels.Count} etiqueta(s) processada(s)!";
                lblStatus.ForeColor = Green;
                statusDot.BackColor = Green;
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-label loop, such as an exception thrown by the
                // poll request itself.
                lblStatus.Text      = "Erro: " + ex.Message;
                lblStatus.ForeColor = Red;
                statusDot.BackColor = Red;
            }
            finally
            {
                // Runs on every return path, including the early returns above, so the guard is
                // always released.
                _isPolling = false;
            }
        }

        /// <summary>
        /// Adds a row for the label, then, if automatic printing is on, prints it, marks each item
        /// as printed on the server and raises the session counter, then beeps. Any exception stops
        /// the remaining steps and shows an error dialog naming the order.
        /// </summary>
        private async Task ProcessLabelAsync(LabelGroup label)
        {
            try
            {
                // 1. Update UI
                this.Invoke(new Action(() =>
                {
                    var productNames = new List<string>();
                    foreach (var item in label.Items)
                    {
                        // Each product is summarized as quantity, "x", then name, for example "2x
                        // Hamburguer Artesanal".
                        productNames.Add($"{item.Quantity}x {item.ProductName}");
                    }

                    var lvItem = new ListViewItem($"#{label.OrderNumber}");
                    lvItem.SubItems.Add(label.TableIdentifier);
                    // Names longer than 20 characters are cut to 18 characters plus "..", so a
                    // 25-character name shows as 20 characters.
                    lvItem.SubItems.Add(label.CustomerName.Length > 20
                        ? label.CustomerName.Substring(0, 18) + ".." : label.CustomerName);
                    lvItem.SubItems.Add(label.Items.Count.ToString());
                    // The joined product summary is capped the same way: past 40 characters it
                    // keeps 38 characters plus "..".
                    lvItem.SubItems.Add(string.Join(", ", productNames).Length > 40
                        ? string.Join(", ", productNames).Substring(0, 38) + ".." : string.Join(", ", productNames));
                    lvItem.SubItems.Add(DateTime.Now.ToString("HH:mm:ss"));

                    // The newest label goes to the top. Once the list passes 200 rows, the oldest
                    // rows at the bottom are dropped.
                    lstLabels.Items.Insert(0, lvItem);
                    while (lstLabels.Items.Count > 200)
                        lstLabels.Items.RemoveAt(lstLabels.Items.Count - 1);

                    ApplyZebraStripes();
                    // After an insert the list holds at least one row, so this hides the
                    // empty-state label.
                    lblEmptyState.Visible = lstLabels.Items.Count == 0;
                }));

                // 2. Print
                if (AppConfig.PrintAutomatically && _printerService != null)
                {
                    // Printing runs on a pool thread so the window stays responsive while the
                    // printer is written to.
                    await Task.Run(() => _printerService.PrintLabel(label));

                    foreach (var item in label.Items)
                    {
                        // Items are marked only after PrintLabel returns without throwing. A
                        // failure here leaves the rest of the label's items unmarked and skips the
                        // counter.
                        await _apiService.MarkLabelAsPrintedAsync(label.OrderId, item.OrderItemId, item.TableItemId);
                    }

                    _printedCount++;
                    this.Invoke(new Action(() => {
                        this.Text = $"FenroVan Label Printer  |  {_printedCount} etiquetas";
                        lblPrintedCount.Text = $"🖨  {_printedCount} etiquetas impressas nesta sessão";
                    }));
                }

                // 3. Tocar som de notificação após processar
                PlayNotificationSound();
            }
            catch (Exception ex)
            {
                this.Invoke(new Action(() => {
                    MessageBox.Show($"Erro ao processar etiqueta do pedido #{label.OrderNumber}:\n{ex.Message}", 
                        "Erro de Impressao", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
            }
        }

        /// <summary>
        /// Any exception from playing the beep is swallowed, so a sound failure never reaches
        /// ProcessLabelAsync's error dialog.
        /// </summary>
        private void PlayNotificationSound()
        {
            try
            {
                if (AppConfig.SoundEnabled)
                    System.Media.SystemSounds.Beep.Play();
            }
            catch { }
        }

        /// <summary>
        /// Prints a fixed sample label synchronously on the UI thread. It is not added to the list,
        /// not counted, and not reported to the server.
        /// </summary>
        private void BtnTestPrint_Click(object? sender, EventArgs e)
        {
            if (_printerService == null)
            {
                MessageBox.Show("Impressora nao configurada.", "Erro",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var testLabel = new LabelGroup
                {
                    OrderId = 9999,
                    OrderNumber = "999999",
                    CustomerName = "TESTE ETIQUETA",
                    TableIdentifier = "01",
                    DeliveryMethod = "table",
                    Items = new List<LabelItem>
                    {
                        new LabelItem { ProductName = "Hamburguer Artesanal", Quantity = 2, Obs = "Sem cebola", FormattedAddons = new List<LabelAddon> { new LabelAddon { Name = "Bacon Extra", Quantity = 1 } } },
                        new LabelItem { ProductName = "Batata Frita Grande", Quantity = 1 }
                    }
                };
                _printerService.PrintLabel(testLabel);
                MessageBox.Show("Impressao de teste enviada!", "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro no teste:\n{ex.Message}", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The close is not cancelled. Stopping the timer prevents further polls, and disposing the
        /// tray icon removes it from the notification area.
        /// </summary>
        private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
        {
            _pollTimer?.Stop();
            trayIcon?.Dispose();
        }
    }
}
