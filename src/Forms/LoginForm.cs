/*
 * Builds a dark-themed login window with server URL, e-mail and password fields, and signs in
 * through the injected ApiService. On submit, the handler checks the inputs and locks the form. It
 * then saves the trimmed URL into AppConfig, points the service at that URL and awaits LoginAsync.
 * On success it closes with DialogResult.OK; otherwise it shows the returned error and unlocks the
 * fields. The settings link also writes the URL box into AppConfig.ServerUrl before opening its
 * dialog.
 */
using KitchenLabelPrinter.Services;

namespace KitchenLabelPrinter.Forms;

public class LoginForm : Form
{
    /// <summary>
    /// Shared service whose base URL is reset from the URL box on every login attempt.
    /// </summary>
    private readonly ApiService _apiService;
    /// <summary>
    /// Assigned with null! here because InitializeComponent, run from the constructor, creates them
    /// all.
    /// </summary>
    private TextBox txtEmail = null!;
    private TextBox txtPassword = null!;
    private TextBox txtUrl = null!;
    private Button btnLogin = null!;
    private Button btnTogglePassword = null!;
    private Label lblStatus = null!;
    private LinkLabel lnkSettings = null!;
    private CheckBox chkRemember = null!;

    private readonly Color DarkBg      = Color.FromArgb(13, 19, 33);
    private readonly Color CardBg      = Color.FromArgb(24, 33, 51);
    private readonly Color FieldBg     = Color.FromArgb(30, 41, 59);
    private readonly Color FieldBgFocus= Color.FromArgb(38, 51, 74);
    private readonly Color BorderSubtle= Color.FromArgb(45, 58, 82);
    private readonly Color TextWhite   = Color.FromArgb(236, 240, 246);
    private readonly Color TextGray    = Color.FromArgb(148, 163, 184);
    private readonly Color TextDim     = Color.FromArgb(100, 113, 135);
    private readonly Color Orange      = Color.FromArgb(234, 88, 12);
    private readonly Color OrangeHover = Color.FromArgb(249, 115, 22);
    private readonly Color Red         = Color.FromArgb(248, 113, 113);
    private readonly Color Blue        = Color.FromArgb(99, 102, 241);

    public LoginForm(ApiService apiService)
    {
        _apiService = apiService;
        InitializeComponent();
    }

    /// <summary>
    /// Lays controls out with a running y offset: each label takes 20px and each box 44px, so the
    /// URL label sits at 152, its box at 172, and the e-mail label at 216. The password box is
    /// narrowed to 276 so the eye button at Right+6 (282) with width 38 ends at 320, the full field
    /// width.
    /// </summary>
    private void InitializeComponent()
    {
        Text = "FenroVan PrinterKDS - Login";
        Size = new Size(440, 560);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        BackColor = DarkBg;
        ForeColor = TextWhite;
        AutoScroll = true;

        var card = new Panel
        {
            BackColor = CardBg,
            Location = new Point(24, 24),
            Size = new Size(376, 480),
            Padding = new Padding(28)
        };
        RoundPanel(card, 14);

        var logoCircle = new Panel
        {
            Size = new Size(56, 56),
            Location = new Point(160, 20),
            BackColor = Orange
        };
        RoundPanel(logoCircle, 16);
        var logoLabel = new Label
        {
            Text = "🖨️",
            Font = new Font("Segoe UI Emoji", 20f),
            Size = new Size(56, 56),
            TextAlign = ContentAlignment.MiddleCenter,
            BackColor = Color.Transparent
        };
        logoCircle.Controls.Add(logoLabel);

        var lblTitle = new Label
        {
            Text = "FenroVan Printer",
            Font = new Font("Segoe UI Semibold", 15f, FontStyle.Bold),
            ForeColor = TextWhite,
            TextAlign = ContentAlignment.MiddleCenter,
            Location = new Point(0, 84),
            Size = new Size(376, 28)
        };
        var lblSubtitle = new Label
        {
            Text = "Conecte-se ao seu restaurante",
            Font = new Font("Segoe UI", 9f),
            ForeColor = TextGray,
            TextAlign = ContentAlignment.MiddleCenter,
            Location = new Point(0, 112),
            Size = new Size(376, 20)
        };

        int y = 152;
        var lblUrl = FieldLabel("SERVIDOR", y); y += 20;
        txtUrl = StyledTextBox(y, "https://seudominio.com");
        txtUrl.Text = AppConfig.ServerUrl;
        y += 44;

        var lblEmail = FieldLabel("E-MAIL", y); y += 20;
        txtEmail = StyledTextBox(y, "seu@email.com");
        y += 44;

        var lblPass = FieldLabel("SENHA", y); y += 20;
        txtPassword = StyledTextBox(y, "Sua senha");
        txtPassword.PasswordChar = '●';
        txtPassword.Size = new Size(276, 32);

        btnTogglePassword = new Button
        {
            Text = "👁",
            Font = new Font("Segoe UI", 9f),
            Location = new Point(txtPassword.Right + 6, y),
            Size = new Size(38, 32),
            FlatStyle = FlatStyle.Flat,
            BackColor = FieldBg,
            ForeColor = TextGray,
            Cursor = Cursors.Hand,
            FlatAppearance = { BorderSize = 1, BorderColor = BorderSubtle }
        };
        btnTogglePassword.FlatAppearance.MouseOverBackColor = FieldBgFocus;
        btnTogglePassword.Click += (s, e) =>
        {
            txtPassword.UseSystemPasswordChar = false;
            txtPassword.PasswordChar = txtPassword.PasswordChar == '\0' ? '●' : '\0';
            btnTogglePassword.ForeColor = txtPassword.PasswordChar == '\0' ? TextWhite : TextGray;
        };
        y += 44;

        btnLogin = new Button
        {
            Text = "ENTRAR",
            Font = new Font("Segoe UI", 11f, FontStyle.Bold),
            BackColor = Orange,
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Location = new Point(0, y + 14),
            Size = new Size(320, 44),
            Cursor = Cursors.Hand,
            TextAlign = ContentAlignment.MiddleCenter
        };
        btnLogin.FlatAppearance.BorderSize = 0;
        btnLogin.FlatAppearance.MouseOverBackColor = OrangeHover;
        btnLogin.Click += BtnLogin_Click;
        y += 72;

        lblStatus = new Label
        {
            Text = "",
            Font = new Font("Segoe UI", 8.5f),
            ForeColor = Red,
            TextAlign = ContentAlignment.MiddleCenter,
            Location = new Point(0, y),
            Size = new Size(320, 34)
        };
        y += 34;

        lnkSettings = new LinkLabel
        {
            Text = "⚙  Configurar impressora",
            Font = new Font("Segoe UI", 8.5f),
            LinkColor = Blue,
            ActiveLinkColor = Blue,
            VisitedLinkColor = Blue,
            LinkBehavior = LinkBehavior.HoverUnderline,
            TextAlign = ContentAlignment.MiddleCenter,
            Location = new Point(60, y),
            Size = new Size(200, 20)
        };
        lnkSettings.Click += (s, e) =>
        {
            AppConfig.ServerUrl = txtUrl.Text;
            using var settingsForm = new SettingsForm();
            settingsForm.ShowDialog();
        };

        // Enter key handling
        txtPassword.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) BtnLogin_Click(s, e); };
        txtEmail.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) txtPassword.Focus(); };

        card.Controls.Add(logoCircle);
        card.Controls.Add(lblTitle);
        card.Controls.Add(lblSubtitle);
        card.Controls.Add(lblUrl);
        card.Controls.Add(txtUrl);
        card.Controls.Add(lblEmail);
        card.Controls.Add(txtEmail);
        card.Controls.Add(lblPass);
        card.Controls.Add(txtPassword);
        card.Controls.Add(btnTogglePassword);
        card.Controls.Add(btnLogin);
        card.Controls.Add(lblStatus);
        card.Controls.Add(lnkSettings);
        Controls.Add(card);
    }

    private Label FieldLabel(string text, int y) => new Label
    {
        Text = text,
        Font = new Font("Segoe UI", 7.5f, FontStyle.Bold),
        ForeColor = TextDim,
        Location = new Point(2, y),
        Size = new Size(200, 16)
    };

    /// <summary>
    /// Swaps the background between FieldBg and FieldBgFocus on Enter and Leave so the focused
    /// field stands out.
    /// </summary>
    private TextBox StyledTextBox(int y, string placeholder)
    {
        var tb = new TextBox
        {
            Font = new Font("Segoe UI", 10f),
            Location = new Point(0, y),
            Size = new Size(320, 32),
            BackColor = FieldBg,
            ForeColor = TextWhite,
            BorderStyle = BorderStyle.FixedSingle
        };
        tb.Enter += (s, e) => tb.BackColor = FieldBgFocus;
        tb.Leave += (s, e) => tb.BackColor = FieldBg;
        return tb;
    }

    private static void RoundPanel(Panel p, int radius)
    {
        var path = new System.Drawing.Drawing2D.GraphicsPath();
        // d is the corner diameter. Four 90-degree arcs go clockwise from the top-left, so radius
        // 14 rounds each corner within a 28px square. The Region clips both drawing and mouse
        // hits.
        int d = radius * 2;
        path.AddArc(0, 0, d, d, 180, 90);
        path.AddArc(p.Width - d, 0, d, d, 270, 90);
        path.AddArc(p.Width - d, p.Height - d, d, d, 0, 90);
        path.AddArc(0, p.Height - d, d, d, 90, 90);
        path.CloseFigure();
        p.Region = new Region(path);
    }

    /// <summary>
    /// Also invoked by Enter in the password box.
    /// </summary>
    private async void BtnLogin_Click(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtEmail.Text) || string.IsNullOrWhiteSpace(txtPassword.Text))
        {
            lblStatus.Text = "Preencha e-mail e senha.";
            return;
        }

        // Keeps the inputs locked while the request is awaited so a second submit cannot start.
        btnLogin.Enabled = false;
        txtEmail.Enabled = false;
        txtPassword.Enabled = false;
        txtUrl.Enabled = false;
        btnLogin.Text = "Conectando...";
        lblStatus.Text = "";

        // The URL is saved before the call, so it persists even if login fails.
        AppConfig.ServerUrl = txtUrl.Text.Trim();
        AppConfig.Save();
        _apiService.SetBaseUrl(AppConfig.ServerUrl);

        // The e-mail is trimmed but the password is sent exactly as typed.
        var (success, error) = await _apiService.LoginAsync(txtEmail.Text.Trim(), txtPassword.Text);

        if (success)
        {
            // Signals success to whoever opened this form with ShowDialog.
            DialogResult = DialogResult.OK;
            Close();
        }
        else
        {
            lblStatus.Text = error;
            btnLogin.Enabled = true;
            txtEmail.Enabled = true;
            txtPassword.Enabled = true;
            txtUrl.Enabled = true;
            btnLogin.Text = "ENTRAR";
        }
    }
}
