using System.Globalization;
using System.Text.Json;
using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>
/// Penyimpanan &amp; penyamaan tipe nilai. Tanggal disimpan sebagai teks ISO
/// (date=yyyy-MM-dd, datetime=yyyy-MM-dd HH:mm:ss) agar perbandingan &amp; urutan lewat
/// SQL query tetap benar.
/// </summary>
public static class Values
{
    public static readonly CultureInfo Id = CultureInfo.GetCultureInfo("id-ID");

    /// <summary>
    /// Parse angka user: koma = desimal, titik = ribuan; tapi satu titik tanpa koma dengan
    /// satu atau dua digit di belakangnya (mis. "2.5") dibaca sebagai desimal.
    /// </summary>
    public static decimal? ParseDecimal(string s)
    {
        // Currency prefix and spaces are dropped first, e.g. "Rp 1.500.000" becomes "1.500.000".
        var t = s.Replace("Rp", "", StringComparison.OrdinalIgnoreCase).Replace(" ", "").Trim();
        if (t.Length == 0) return null;

        // Examples: "2.5" gives 2.5 and "2.50" gives 2.50 via invariant culture. "1.500" has three
        // digits after the dot, so it goes through id-ID and gives 1500.
        var dotOnly = t.Count(c => c == '.') == 1 && !t.Contains(',');
        if (dotOnly)
        {
            var digitsAfter = t.Length - t.IndexOf('.') - 1;
            dotOnly = digitsAfter is 1 or 2;
        }

        // Non-numeric text makes decimal.Parse throw FormatException rather than return null. Only
        // empty input yields null.
        return dotOnly
            ? decimal.Parse(t, NumberStyles.Number, CultureInfo.InvariantCulture)
            : decimal.Parse(t, NumberStyles.Number, Id);
    }

    /// <summary>Nilai teks dari kolom date/datetime — dari server berformat ISO biasa.</summary>
    private static DateTime? ToDate(object? v)
    {
        switch (v)
        {
            case DateTime d: return d;
            case DateOnly d: return d.ToDateTime(TimeOnly.MinValue);
            case DateTimeOffset d: return d.LocalDateTime;
            case string s:
                // ISO forms are tried first, then day-first slash forms, so "03/04/2024" means 3
                // April. The loose fallback only sees strings none of these matched.
                if (DateTime.TryParseExact(s.Trim(), new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "dd/MM/yyyy", "d/M/yyyy" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                    return dt;
                if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var any))
                    return any;
                return null;
            default: return null;
        }
    }

    /// <summary>Konversi JsonElement (dari server) ke nilai standar yang dipakai sistem &amp; formula.</summary>
    private static object? FromJson(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.String => e.GetString(),
        JsonValueKind.Number => e.GetDecimal(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null,
    };

    /// <summary>
    /// Satu-satunya konversi nilai ke tipe kolom: number/money → decimal, integer → long,
    /// bool → bool, date/datetime → DateTime, lainnya → string. Kosong → null.
    /// </summary>
    public static object? Normalize(string type, object? value)
    {
        var v = value is JsonElement e ? FromJson(e) : value;
        if (v is null or DBNull) return null;
        if (v is string blank && string.IsNullOrWhiteSpace(blank) && type is not ("text" or "longtext")) return null;
        switch (type)
        {
            case "number":
            case "money":
                return v is string n ? ParseDecimal(n) : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
            case "integer":
                return v is string i ? (long)Math.Round(ParseDecimal(i)!.Value) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
            case "bool":
                return v is string b
                    ? b.Trim().ToLowerInvariant() is "true" or "1" or "ya" or "yes"
                    : v is bool flag ? flag : Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
            case "date":
                return ToDate(v)?.Date;
            case "datetime":
                return ToDate(v);
            default:
                return v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Format nilai untuk disimpan sebagai teks di SQLite.</summary>
    public static object? ToStorableText(string type, object? v)
    {
        if (v is null) return null;
        // A date column keeps only yyyy-MM-dd and drops the time. Any other DateTime keeps
        // seconds, and non-DateTime values pass through untouched.
        return type == "date" && v is DateTime d
            ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : v is DateTime dt2
                ? dt2.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : v;
    }

    /// <summary>Bentuk tampil nilai: rupiah untuk money (pasang <paramref name="money"/> bila kolomnya money).</summary>
    public static string Display(ColumnDef? col, object? v, bool money = false)
    {
        if (v == null) return "";
        var type = col?.Type ?? "text";

        switch (v)
        {
            case decimal d:
                // Money shows up to two decimals in id-ID style, e.g. 1234567.5 becomes "Rp
                // 1.234.567,5". Other decimals keep up to four.
                return money || type == "money" ? "Rp " + d.ToString("#,0.##", Id) : d.ToString("#,0.####", Id);
            case long l:
                // For long values only the money flag selects rupiah; the column type is not
                // checked here.
                return money ? "Rp " + l.ToString("#,0", Id) : l.ToString("#,0", Id);
            case bool b:
                return b ? "Ya" : "Tidak";
            case DateTime dt:
                return type == "datetime" ? dt.ToString("dd MMM yyyy HH:mm", Id) : dt.ToString("dd MMM yyyy", Id);
            default:
                return v.ToString() ?? "";
        }
    }
}
