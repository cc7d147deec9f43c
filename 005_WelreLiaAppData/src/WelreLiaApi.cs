/*
 * Wraps one HttpClient that calls a REST server for login, registration, account and app
 * management, and row query, insert, update, delete and aggregate calls under
 * desktop/apps/{id}/rows. Every call goes through SendAsync, which sends any body as JSON and
 * reads a success response into the requested type. Network errors, timeouts and error statuses
 * all become an ApiException carrying a message for the user. LoginAsync and RegisterAsync store
 * the returned token through UseToken, which puts it in the client's default Authorization header.
 * Later calls then carry that token until Logout or another UseToken call replaces it.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace WelreLia.AppData;

/// <summary>
/// Panggilan REST ke server terpusat WelreLia. Server mengembalikan camelCase;
/// deserialisasi memakai <see cref="JsonSerializerDefaults.Web"/> (case-insensitive).
/// </summary>
public sealed class WelreLiaApi : IDisposable
{
    /// <summary>Default publik (tanpa / di akhir).</summary>
    public const string DefaultBaseUrl = "https://app.cloud.example/dapi";

    /// <summary>
    /// Web defaults write camelCase names and match response properties case-insensitively, both
    /// for requests and for responses.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient http;

    /// <summary>
    /// The constructor always stores the base with one trailing slash, so trimming it here gives
    /// back the form that was passed in, e.g. "base/" is stored as "base/" and reported as "base".
    /// </summary>
    public string BaseUrl => http.BaseAddress?.ToString().TrimEnd('/') ?? "";
    public string? Token { get; private set; }
    public string? FullName { get; private set; }
    public bool IsLoggedIn => !string.IsNullOrEmpty(Token);

    public WelreLiaApi(string? baseUrl = null)
    {
        // The slash is trimmed and then added back once in the Uri. Relative paths such as
        // "auth/login" then resolve under the base path instead of replacing its last segment.
        var b = string.IsNullOrWhiteSpace(baseUrl) ? DefaultBaseUrl : baseUrl.Trim().TrimEnd('/');
        http = new HttpClient
        {
            BaseAddress = new Uri($"{b}/"),
            Timeout = TimeSpan.FromSeconds(30),
        };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("WelreLiaStudio/1.0");
    }

    /// <summary>Pasang token (setelah login atau sesi tersimpan).</summary>
    public void UseToken(string? token, string? fullName = null)
    {
        // A blank token counts as none, so IsLoggedIn becomes false and the header is removed.
        Token = string.IsNullOrWhiteSpace(token) ? null : token;
        FullName = fullName;
        // The header is set on the shared client, so every later request sends it.
        http.DefaultRequestHeaders.Authorization = Token == null
            ? null
            : new AuthenticationHeaderValue("Bearer", Token);
    }

    // ---------- Auth ----------

    public async Task<AuthResult> LoginAsync(string email, string password, CancellationToken ct = default)
    {
        // SendAsync throws on any failure, so the token is stored only after a successful
        // response. Login always sends remember = true.
        var r = await SendAsync<AuthResult>(HttpMethod.Post, "auth/login",
            new { email, password, remember = true }, ct);
        UseToken(r.Token, r.FullName);
        return r;
    }

    public async Task<AuthResult> RegisterAsync(string fullName, string email, string password, CancellationToken ct = default)
    {
        var r = await SendAsync<AuthResult>(HttpMethod.Post, "auth/register",
            new { fullName, email, password }, ct);
        UseToken(r.Token, r.FullName);
        return r;
    }

    /// <summary>
    /// The response body is read as a JsonElement only so that any JSON shape is accepted. It is
    /// then discarded.
    /// </summary>
    public Task ForgotPasswordAsync(string email, CancellationToken ct = default)
        => SendAsync<JsonElement>(HttpMethod.Post, "auth/forgot", new { email }, ct);

    /// <summary>
    /// Clears only the local token and header; no request is sent to the server.
    /// </summary>
    public void Logout() => UseToken(null, null);

    // ---------- Akun & Aplikasi ----------

    /// <summary>Paket &amp; detail akun.</summary>
    public Task<AccountInfo> MeAsync(CancellationToken ct = default)
        => SendAsync<AccountInfo>(HttpMethod.Get, "desktop/me", null, ct);

    public Task<List<CloudAppSummary>> ListAppsAsync(CancellationToken ct = default)
        => SendAsync<List<CloudAppSummary>>(HttpMethod.Get, "desktop/apps", null, ct);

    public Task<CloudApp> GetAppAsync(Guid id, CancellationToken ct = default)
        => SendAsync<CloudApp>(HttpMethod.Get, $"desktop/apps/{id}", null, ct);

    public Task<CloudApp> SaveAppAsync(Guid id, string name, string schemaJson, CancellationToken ct = default)
        => SendAsync<CloudApp>(HttpMethod.Put, $"desktop/apps/{id}", new { name, schemaJson }, ct);

    public Task DeleteAppAsync(Guid id, CancellationToken ct = default)
        => SendAsync<JsonElement>(HttpMethod.Delete, $"desktop/apps/{id}", null, ct);

    // ---------- Data (endpoint /desktop/apps/{id}/rows/...) ----------

    internal Task<CloudRows> QueryRowsAsync(Guid app, string table, object query, CancellationToken ct)
        => SendAsync<CloudRows>(HttpMethod.Post, $"desktop/apps/{app}/rows/{table}/query", query, ct);

    internal Task<CloudRow> GetRowAsync(Guid app, string table, long id, CancellationToken ct)
        => SendAsync<CloudRow>(HttpMethod.Get, $"desktop/apps/{app}/rows/{table}/{id}", null, ct);

    internal async Task<long> InsertRowAsync(Guid app, string table, Dictionary<string, object?> data, CancellationToken ct)
    {
        var r = await SendAsync<JsonElement>(HttpMethod.Post, $"desktop/apps/{app}/rows/{table}", new { data }, ct);
        // The success body must be an object with a numeric "id". Otherwise GetProperty or
        // GetInt64 throws its own exception, not an ApiException.
        return r.GetProperty("id").GetInt64();
    }

    internal Task UpdateRowAsync(Guid app, string table, long id, Dictionary<string, object?> data, CancellationToken ct)
        => SendAsync<JsonElement>(HttpMethod.Put, $"desktop/apps/{app}/rows/{table}/{id}", new { data }, ct);

    internal Task DeleteRowAsync(Guid app, string table, long id, CancellationToken ct)
        => SendAsync<JsonElement>(HttpMethod.Delete, $"desktop/apps/{app}/rows/{table}/{id}", null, ct);

    internal async Task<decimal> AggregateAsync(Guid app, string table, object body, CancellationToken ct)
    {
        var r = await SendAsync<JsonElement>(HttpMethod.Post, $"desktop/apps/{app}/rows/{table}/aggregate", body, ct);
        // Same rule as the insert: the body must hold a numeric "value".
        return r.GetProperty("value").GetDecimal();
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        using var req = new HttpRequestMessage(method, path);
        // A null body means the request has no content, as in the GET and DELETE calls here.
        if (body != null) req.Content = JsonContent.Create(body, options: Json);

        HttpResponseMessage res;
        try
        {
            // If the caller cancels, the TaskCanceledException passes through unchanged.
            res = await http.SendAsync(req, ct);
        }
        catch (HttpRequestException ex)
        {
            // Status 0 marks the case where no HTTP response arrived at all.
            throw new ApiException("Tidak bisa terhubung ke WelreLia. Periksa koneksi internet. (" + ex.Message + ")", 0);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            // HttpClient reports its 30-second Timeout as a TaskCanceledException. The filter
            // keeps that case apart from cancellation by the caller.
            throw new ApiException("Server WelreLia tidak merespons (timeout). Coba lagi.", HttpStatusCode.RequestTimeout);
        }

        using (res)
        {
            if (res.IsSuccessStatusCode)
                return (await res.Content.ReadFromJsonAsync<T>(Json, ct))!;

            string message;
            try
            {
                // The error body's Errors array is joined with spaces, e.g. ["A","B"] gives "A B".
                var err = await res.Content.ReadFromJsonAsync<ApiErrorBody>(Json, ct);
                message = string.Join(" ", err?.Errors ?? Array.Empty<string>());
            }
            catch
            {
                // Bukan JSON (mis. halaman nginx 413/502).
                message = "";
            }

            // The message is empty when the body is not JSON, has no Errors, or holds an empty
            // array. For example, a 401 with an HTML body gets the session-ended message.
            if (message.Length == 0)
            {
                message = res.StatusCode switch
                {
                    HttpStatusCode.Unauthorized => "Sesi login berakhir. Silakan masuk lagi.",
                    HttpStatusCode.TooManyRequests => "Terlalu banyak percobaan. Tunggu 1 menit lalu coba lagi.",
                    HttpStatusCode.NotFound => "Tidak ditemukan di server WelreLia.",
                    _ => $"Server WelreLia menolak permintaan ({(int)res.StatusCode}).",
                };
            }
            throw new ApiException(message, res.StatusCode);
        }
    }

    /// <summary>
    /// Disposes the owned HttpClient; the instance cannot send requests afterwards.
    /// </summary>
    public void Dispose() => http.Dispose();
}

/// <summary>
/// Carries a message and an optional inner exception. WelreLiaApi itself does not throw it.
/// </summary>
public sealed class DataStoreException : Exception
{
    public DataStoreException(string message, Exception? inner = null) : base(message, inner) { }
}
