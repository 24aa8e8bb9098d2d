/*
 * Talks to the order server over one HttpClient whose CookieContainer keeps the session cookie, so
 * the login made by LoginAsync is sent along with later poll and mark calls. LoginAsync must run
 * first: it scrapes a CSRF token from the login page and posts the credentials. It then checks
 * body markers, the final redirect URI, the cookie jar and a protected page, in that order.
 * PollProductionLabelsAsync returns failures as a LabelApiResponse with Success false, and
 * MarkLabelAsPrintedAsync ignores them. SetBaseUrl changes only the target address and leaves
 * stored cookies in place.
 */
using KitchenLabelPrinter.Models;
using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace KitchenLabelPrinter.Services
{
    public class ApiService
    {
        private readonly HttpClient _httpClient;
        private string _baseUrl;
        /// <summary>
        /// Shared by the handler and LoginAsync: the handler stores cookies from each response
        /// here, and LoginAsync reads it back to confirm a session was created.
        /// </summary>
        private readonly CookieContainer _cookieContainer = new();

        public ApiService(string baseUrl)
        {
            _baseUrl = baseUrl.TrimEnd('/');
            var handler = new HttpClientHandler
            {
                CookieContainer = _cookieContainer,
                UseCookies = true,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            // Each request, including every step of LoginAsync, is limited to 10 seconds; an
            // expiry surfaces as TaskCanceledException, which the general catch blocks report with
            // its message.
            _httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(10)
            };
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "KitchenLabelPrinter/1.0");
            _httpClient.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
        }

        /// <summary>
        /// Points later calls at another server, stripping trailing slashes as the constructor does.
        /// </summary>
        public void SetBaseUrl(string baseUrl)
        {
            _baseUrl = baseUrl.TrimEnd('/');
        }

        /// <summary>
        /// Faz login usando EMAIL + SENHA.
        /// 1) GET /login para obter csrf_token e cookie de sessão
        /// 2) POST /login-submit com email, password e csrf_token
        /// 3) Segue o redirect e valida que há um cookie de sessão válido
        /// </summary>
        public async Task<(bool Success, string Message)> LoginAsync(string email, string password)
        {
            try
            {
                // Step 1: GET /login to get csrf_token and session cookie
                var loginPage = await _httpClient.GetAsync($"{_baseUrl}/login");
                // Runs before the POST because the token is scraped from this page, and the
                // handler keeps any cookie this response sets for the POST.
                var loginHtml = await loginPage.Content.ReadAsStringAsync();
                var csrfToken = ExtractCsrfToken(loginHtml);

                // A missing marker and an empty value attribute both stop here, before any
                // credentials are sent.
                if (string.IsNullOrEmpty(csrfToken))
                {
                    return (false, "Nao foi possivel obter o token de seguranca.");
                }

                // Step 2: POST /login-submit
                var formData = new Dictionary<string, string>
                {
                    { "email", email },
                    { "password", password },
                    { "csrf_token", csrfToken }
                };

                using var content = new FormUrlEncodedContent(formData);
                using var request = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}/login-submit");
                request.Content = content;
                request.Headers.Add("Referer", $"{_baseUrl}/login");

                using var response = await _httpClient.SendAsync(request);

                // Read response content for error detection
                var responseContent = await response.Content.ReadAsStringAsync();

                // Error markers in the response = credentials rejected
                if (responseContent.Contains("invalid_credentials") ||
                    responseContent.Contains("login?error=") ||
                    responseContent.Contains("account_suspended") ||
                    responseContent.Contains("invalid_email") ||
                    responseContent.Contains("too_many_attempts"))
                {
                    // The combined check above catches every marker; these inner tests only pick
                    // the message, with invalid_credentials checked first when several appear.
                    if (responseContent.Contains("invalid_credentials"))
                    {
                        return (false, "E-mail ou senha invalidos.");
                    }
                    if (responseContent.Contains("too_many_attempts"))
                    {
                        return (false, "Muitas tentativas. Aguarde 15 minutos.");
                    }
                    return (false, "Falha na autenticacao.");
                }

                // Check if redirected to /login (meaning failure)
                var requestUri = response.RequestMessage?.RequestUri?.ToString() ?? "";
                // RequestUri is the address after automatic redirects, so landing on
                // /login?error=x fails here, while a URI containing success=logged_out is let
                // through.
                if (requestUri.Contains("/login") && !requestUri.Contains("success=logged_out"))
                {
                    return (false, "E-mail ou senha invalidos.");
                }

                // Verify session cookie is set and valid
                var allCookies = _cookieContainer.GetCookies(new Uri(_baseUrl));
                Cookie? sessionCookie = null;
                // Accepts the first of three known session cookie names with a non-empty value; an
                // empty cookie of such a name is skipped rather than treated as a session.
                foreach (Cookie c in allCookies)
                {
                    if (c.Name == "PHPSESSID" || c.Name == "KITCHENPRINTER" || c.Name == "KITCHENLABEL")
                    {
                        if (!string.IsNullOrEmpty(c.Value))
                        {
                            sessionCookie = c;
                            break;
                        }
                    }
                }

                if (sessionCookie == null)
                {
                    return (false, "Falha na autenticacao. Sessao nao criada.");
                }

                // Verify login was successful by accessing protected page
                try
                {
                    // The session is tried against a protected page; text markers in the response
                    // decide the result, and the status code is not checked.
                    var dashboardResponse = await _httpClient.GetAsync($"{_baseUrl}/tenant/dashboard");
                    var dashboardContent = await dashboardResponse.Content.ReadAsStringAsync();

                    // The last test passes any page mentioning dashboard unless it also mentions
                    // login, so a redirect back to the login form fails this branch.
                    if (dashboardContent.Contains("Gestao de Pedidos") ||
                        dashboardContent.Contains("tenant/dashboard") ||
                        dashboardContent.Contains("dashboard.view") ||
                        (dashboardContent.Contains("dashboard") && !dashboardContent.Contains("login")))
                    {
                        return (true, "Login realizado com sucesso!");
                    }

                    // Second chance when the dashboard markers are absent: the orders page counts
                    // as access if it mentions Pedido.
                    var ordersResponse = await _httpClient.GetAsync($"{_baseUrl}/tenant/orders");
                    var ordersContent = await ordersResponse.Content.ReadAsStringAsync();

                    if (ordersContent.Contains("Gestao de Pedidos") ||
                        ordersContent.Contains("Pedido"))
                    {
                        return (true, "Login realizado com sucesso!");
                    }

                    return (false, "Login realizado, mas sem permissao de acesso ao painel.");
                }
                catch
                {
                    // Any error during the two probes gives this message instead of the outer
                    // connection errors.
                    return (false, "Erro ao verificar acesso ao painel.");
                }
            }
            catch (HttpRequestException ex)
            {
                return (false, $"Erro de conexao: {ex.Message}");
            }
            catch (Exception ex)
            {
                return (false, $"Erro: {ex.Message}");
            }
        }

        /// <summary>
        /// Poll the production labels API.
        /// </summary>
        public async Task<LabelApiResponse> PollProductionLabelsAsync(string? sector = null)
        {
            try
            {
                // The _t query value changes each second, so successive poll URLs differ.
                var url = $"{_baseUrl}/api/kitchen/production-labels?_t={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
                
                // Append sector filter if specified
                if (!string.IsNullOrEmpty(sector) && sector != "both")
                {
                    // The URL already carries ?_t, so this always appends with &, e.g. sector bar
                    // gives ...?_t=<seconds>&sector=bar; null, empty and both send no sector
                    // filter.
                    url += $"{(url.Contains("?") ? "&" : "?")}sector={sector}";
                }
                
                using var httpResponse = await _httpClient.GetAsync(url);
                // Checked before EnsureSuccessStatusCode so an expired session returns a readable
                // failure; any other error status throws and becomes the connection message below.
                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new LabelApiResponse { Success = false, Error = "Sessão expirada. Faça login novamente." };
                }
                httpResponse.EnsureSuccessStatusCode();
                var response = await httpResponse.Content.ReadAsStringAsync();
                return JsonSerializer.Deserialize<LabelApiResponse>(response)!;
            }
            catch (HttpRequestException)
            {
                return new LabelApiResponse { Success = false, Error = "Erro de conexão com o servidor." };
            }
            catch (Exception ex)
            {
                return new LabelApiResponse { Success = false, Error = $"Erro: {ex.Message}" };
            }
        }

        /// <summary>
        /// Marca label como impressa no banco de dados.
        /// </summary>
        public async Task MarkLabelAsPrintedAsync(int orderId, int? orderItemId, int? tableItemId)
        {
            try
            {
                // Either item id may be null; the values are sent exactly as given.
                var payload = new MarkLabelPrintedPayload
                {
                    OrderId = orderId,
                    OrderItemId = orderItemId,
                    TableItemId = tableItemId
                };
                var json = JsonSerializer.Serialize(payload);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                // The response status is not read, so a rejection by the server goes unnoticed,
                // just as a thrown exception does.
                await _httpClient.PostAsync($"{_baseUrl}/api/kitchen/mark-label-printed", content);
            }
            catch
            {
                // Falha silenciosa — label já foi impressa, não é crítico
            }
        }

        /// <summary>
        /// Extracts csrf_token from HTML login form (supports both single and double quotes).
        /// </summary>
        private static string? ExtractCsrfToken(string html)
        {
            // Try double quotes first
            var marker = "name=\"csrf_token\" value=\"";
            var idx = html.IndexOf(marker);
            if (idx == -1)
            {
                // Try single quotes
                marker = "name='csrf_token' value='";
                idx = html.IndexOf(marker);
            }

            if (idx == -1)
            {
                return null;
            }

            idx += marker.Length;
            // The closing quote is the last character of whichever marker matched, so a
            // double-quoted value ends at the next double quote. Example: name="csrf_token"
            // value="ab12" yields ab12; other attribute orders or spacing are not found.
            var end = html.IndexOf(marker[^1], idx);
            if (end == -1)
            {
                return null;
            }

            return html.Substring(idx, end - idx);
        }
    }
}
