// STAND-IN: a small working replacement of the WelreLia Cloud server, which cannot be had here.
// It answers every path that WelreLia.AppData.WelreLiaApi calls, with the same camelCase JSON
// shapes, keeping everything in memory for as long as it runs. Sign-in is a plain stand-in:
// users and passwords in memory, a random token per login. Every account is on the free plan
// (unpaid) and its app and row limits are enforced.
// Start: dotnet run --project stubs/WelreLiaCloud -- --urls http://127.0.0.1:5080
using System.Security.Cryptography;
using System.Text.Json;

CloudStub.Build(args).Run();

public static class CloudStub
{
    public const int MaxApps = 3;
    public const int MaxRows = 1000;

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateSlimBuilder(args).Build();
        var users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        var tokens = new Dictionary<string, User>();
        var gate = new object();

        string Login(User u)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            tokens[token] = u;
            return token;
        }

        app.MapPost("/auth/register", (RegisterBody b) =>
        {
            lock (gate)
            {
                if (string.IsNullOrWhiteSpace(b.FullName) || string.IsNullOrWhiteSpace(b.Email) || string.IsNullOrEmpty(b.Password))
                    return Error(400, "Nama, email, dan password wajib diisi.");
                if (users.ContainsKey(b.Email.Trim())) return Error(409, "Email ini sudah terdaftar.");
                var u = new User(b.Email.Trim(), b.FullName.Trim(), b.Password);
                users[u.Email] = u;
                return Results.Ok(new { token = Login(u), fullName = u.FullName });
            }
        });
        app.MapPost("/auth/login", (LoginBody b) =>
        {
            lock (gate)
            {
                if (b.Email is null || !users.TryGetValue(b.Email.Trim(), out var u) || u.Password != b.Password)
                    return Error(400, "Email atau password salah.");
                return Results.Ok(new { token = Login(u), fullName = u.FullName });
            }
        });
        app.MapPost("/auth/forgot", (ForgotBody _) => Results.Ok(new { }));

        var desktop = app.MapGroup("/desktop").AddEndpointFilter(async (ctx, next) =>
        {
            var auth = ctx.HttpContext.Request.Headers.Authorization.ToString();
            User? user;
            lock (gate) tokens.TryGetValue(auth.StartsWith("Bearer ") ? auth[7..] : "", out user);
            if (user is null) return Error(401, "Sesi login berakhir. Silakan masuk lagi.");
            ctx.HttpContext.Items[nameof(User)] = user;
            return await next(ctx);
        });
        static User Me(HttpContext http) => (User)http.Items[nameof(User)]!;

        desktop.MapGet("/me", (HttpContext http) =>
        {
            lock (gate)
            {
                var u = Me(http);
                return Results.Ok(new
                {
                    email = u.Email, fullName = u.FullName, plan = "free", planLabel = "Gratis",
                    maxApps = MaxApps, maxRows = MaxRows, apps = u.Apps.Count, rows = u.RowCount,
                });
            }
        });
        desktop.MapGet("/apps", (HttpContext http) =>
        {
            lock (gate)
                return Results.Ok(Me(http).Apps.Values.OrderByDescending(a => a.UpdatedAt)
                    .Select(a => new { id = a.Id, name = a.Name, updatedAt = a.UpdatedAt, rows = a.RowCount }).ToList());
        });
        desktop.MapGet("/apps/{id:guid}", (HttpContext http, Guid id) =>
        {
            lock (gate)
                return Me(http).Apps.TryGetValue(id, out var a) ? Results.Ok(a.Summary()) : Error(404, "Aplikasi tidak ditemukan.");
        });
        desktop.MapPut("/apps/{id:guid}", (HttpContext http, Guid id, AppBody b) =>
        {
            lock (gate)
            {
                var u = Me(http);
                if (string.IsNullOrWhiteSpace(b.Name) || string.IsNullOrWhiteSpace(b.SchemaJson))
                    return Error(400, "Nama dan isi aplikasi wajib diisi.");
                if (!u.Apps.TryGetValue(id, out var a))
                {
                    if (u.Apps.Count >= MaxApps)
                        return Error(403, $"Paket Gratis dibatasi {MaxApps} aplikasi. Hapus aplikasi lain atau tingkatkan paket.");
                    u.Apps[id] = a = new StoredApp(id);
                }
                a.Name = b.Name.Trim();
                a.SchemaJson = b.SchemaJson;
                a.UpdatedAt = DateTime.UtcNow;
                return Results.Ok(a.Summary());
            }
        });
        desktop.MapDelete("/apps/{id:guid}", (HttpContext http, Guid id) =>
        {
            lock (gate)
                return Me(http).Apps.Remove(id) ? Results.Ok(new { }) : Error(404, "Aplikasi tidak ditemukan.");
        });

        // ---- rows of one app's table ----
        var rows = desktop.MapGroup("/apps/{id:guid}/rows/{table}");
        IResult WithTable(HttpContext http, Guid id, string table, Func<User, Dictionary<long, Row>, StoredApp, IResult> work)
        {
            lock (gate)
            {
                var u = Me(http);
                if (!u.Apps.TryGetValue(id, out var a)) return Error(404, "Aplikasi tidak ditemukan.");
                if (!a.Tables.TryGetValue(table, out var t)) a.Tables[table] = t = new();
                return work(u, t, a);
            }
        }

        rows.MapPost("/query", (HttpContext http, Guid id, string table, QueryBody q) => WithTable(http, id, table, (_, t, _) =>
        {
            var hits = t.Values.Where(r => InPeriod(r, q.DateColumn, q.From, q.To)
                    && (string.IsNullOrWhiteSpace(q.Search) || r.Data.Values.Any(v => Text(v).Contains(q.Search, StringComparison.OrdinalIgnoreCase))))
                .OrderByDescending(r => r.Id).ToList();
            var page = hits.Skip(Math.Max(0, q.Skip)).Take(Math.Clamp(q.Take, 1, 5000)).Select(r => r.Json());
            return Results.Ok(new { rows = page.ToList(), total = hits.Count });
        }));
        rows.MapGet("/{row:long}", (HttpContext http, Guid id, string table, long row) => WithTable(http, id, table, (_, t, _) =>
            t.TryGetValue(row, out var r) ? Results.Ok(r.Json()) : Error(404, "Data tidak ditemukan.")));
        rows.MapPost("", (HttpContext http, Guid id, string table, RowBody b) => WithTable(http, id, table, (u, t, a) =>
        {
            if (u.RowCount >= MaxRows)
                return Error(403, $"Paket Gratis dibatasi {MaxRows} baris data. Hapus data lama atau tingkatkan paket.");
            var r = new Row(++a.LastRowId, new(b.Data ?? new()));
            t[r.Id] = r;
            return Results.Ok(new { id = r.Id });
        }));
        rows.MapPut("/{row:long}", (HttpContext http, Guid id, string table, long row, RowBody b) => WithTable(http, id, table, (_, t, _) =>
        {
            if (!t.TryGetValue(row, out var r)) return Error(404, "Data tidak ditemukan.");
            foreach (var (k, v) in b.Data ?? new()) r.Data[k] = v;
            return Results.Ok(new { });
        }));
        rows.MapDelete("/{row:long}", (HttpContext http, Guid id, string table, long row) => WithTable(http, id, table, (_, t, _) =>
            t.Remove(row) ? Results.Ok(new { }) : Error(404, "Data tidak ditemukan.")));
        rows.MapPost("/aggregate", (HttpContext http, Guid id, string table, AggregateBody q) => WithTable(http, id, table, (_, t, _) =>
        {
            var inPeriod = t.Values.Where(r => InPeriod(r, q.DateColumn, q.From, q.To)).ToList();
            var nums = inPeriod.Select(r => q.Column != null && r.Data.TryGetValue(q.Column, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : (decimal?)null)
                .OfType<decimal>().ToList();
            decimal? value = q.Func switch
            {
                "count" => inPeriod.Count,
                "sum" => nums.Sum(),
                "avg" => nums.Count == 0 ? 0 : nums.Average(),
                "min" => nums.Count == 0 ? 0 : nums.Min(),
                "max" => nums.Count == 0 ? 0 : nums.Max(),
                _ => null,
            };
            return value is null ? Error(400, "Agregat tidak valid.") : Results.Ok(new { value });
        }));
        return app;
    }

    private static IResult Error(int status, string message) => Results.Json(new { errors = new[] { message } }, statusCode: status);

    private static string Text(JsonElement v) => v.ValueKind == JsonValueKind.String ? v.GetString()! : v.GetRawText();

    /// <summary>Dates travel as ISO text, so [from, to) compares as text; no date column means no filter.</summary>
    private static bool InPeriod(Row r, string? dateColumn, string? from, string? to) =>
        dateColumn is null || from is null || to is null
        || r.Data.TryGetValue(dateColumn, out var v) && v.ValueKind == JsonValueKind.String
           && string.CompareOrdinal(v.GetString(), from) >= 0 && string.CompareOrdinal(v.GetString(), to) < 0;

    private sealed record User(string Email, string FullName, string Password)
    {
        public Dictionary<Guid, StoredApp> Apps { get; } = new();
        public int RowCount => Apps.Values.Sum(a => a.RowCount);
    }

    private sealed class StoredApp(Guid id)
    {
        public Guid Id => id;
        public string Name = "";
        public string SchemaJson = "";
        public DateTime UpdatedAt;
        public long LastRowId;
        public Dictionary<string, Dictionary<long, Row>> Tables { get; } = new(StringComparer.OrdinalIgnoreCase);
        public int RowCount => Tables.Values.Sum(t => t.Count);
        public object Summary() => new { id = Id, name = Name, schemaJson = SchemaJson, updatedAt = UpdatedAt };
    }

    private sealed record Row(long Id, Dictionary<string, JsonElement> Data)
    {
        public object Json() => new { id = Id, data = Data };
    }

    private sealed record RegisterBody(string? FullName, string? Email, string? Password);
    private sealed record LoginBody(string? Email, string? Password, bool Remember);
    private sealed record ForgotBody(string? Email);
    private sealed record AppBody(string? Name, string? SchemaJson);
    private sealed record QueryBody(string? Search, string? DateColumn, string? From, string? To, int Take, int Skip);
    private sealed record RowBody(Dictionary<string, JsonElement>? Data);
    private sealed record AggregateBody(string? Func, string? Column, string? DateColumn, string? From, string? To);
}
