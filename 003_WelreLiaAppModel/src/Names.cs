/*
 * Validates and derives internal table and column names. IsValid requires a lowercase ASCII letter
 * first, then up to 39 lowercase letters, digits or underscores, and no reserved word (checked
 * case-insensitively). From turns a free-form label into such a name: it strips accents, keeps
 * ASCII letters and digits, and collapses other runs into one underscore. It then fixes a
 * non-letter start, the length, reserved words and clashes with existing names.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WelreLia.AppModel;

/// <summary>
/// Nama internal tabel/kolom: huruf kecil, dari huruf depan, lalu huruf/angka/garis bawah;
/// kata tercadang SQL tak dipakai.
/// </summary>
public static partial class Names
{
    public const int MaxLength = 40;

    /// <summary>
    /// The first letter plus up to 39 more characters equals MaxLength, 40.
    /// </summary>
    [GeneratedRegex("^[a-z][a-z0-9_]{0,39}$")]
    private static partial Regex Pattern();

    public static bool IsValid(string? name) =>
        name is not null && Pattern().IsMatch(name) && !Reserved.Contains(name);

    /// <summary>
    /// Turunkan nama internal dari judul (label), tanpa bentrok dengan <paramref name="existing"/>.
    /// </summary>
    public static string From(string? label, IEnumerable<string>? existing = null, string fallback = "kolom")
    {
        var chars = new StringBuilder();
        // FormD splits accented letters into a base letter and a mark, so "Café" becomes "cafe".
        foreach (var ch in (label ?? "").Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark)
            {
                continue; // buang tanda aksen
            }

            var lower = char.ToLowerInvariant(ch);
            if ((lower is >= 'a' and <= 'z') || (lower is >= '0' and <= '9'))
            {
                chars.Append(lower);
            }
            else if (chars.Length > 0 && chars[chars.Length - 1] != '_')
            {
                chars.Append('_');
            }
        }

        var s = chars.ToString().Trim('_');
        // For example, "2 Harga" becomes "2_harga", then "kolom_2_harga" with the default
        // fallback.
        if (s.Length == 0 || !char.IsLetter(s[0]))
        {
            s = fallback + (s.Length > 0 ? "_" + s : "");
        }

        if (s.Length > MaxLength)
        {
            s = s.Substring(0, MaxLength).TrimEnd('_');
        }

        // For example, "Order" becomes "order_1".
        if (Reserved.Contains(s))
        {
            s += "_1";
        }

        // Clashes ignore case; with existing harga and harga_2, "Harga" becomes harga_3, and the
        // base is cut so the suffix still fits in 40 characters.
        var taken = new HashSet<string>(existing ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        if (!taken.Contains(s))
        {
            return s;
        }

        for (int n = 2; ; n++)
        {
            var suffix = "_" + n;
            var slice = (s.Length + suffix.Length > MaxLength ? s.Substring(0, MaxLength - suffix.Length) : s) + suffix;
            if (!taken.Contains(slice))
            {
                return slice;
            }
        }
    }

    /// <summary>Daftar nama di pola CSV (dipisah koma).</summary>
    public static IReadOnlyList<string> SplitList(string? csv) =>
        (csv ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();

    private static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "id", "select", "from", "where", "table", "order", "group", "user", "index", "key", "primary",
        "insert", "update", "delete", "create", "drop", "alter", "and", "or", "not", "null", "default",
        "check", "column", "values", "limit", "offset", "desc", "asc",
    };
}
