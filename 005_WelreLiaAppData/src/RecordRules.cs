using System.Globalization;
using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>
/// Aturan membentuk record sebelum disimpan:
/// NewRecord (default) dan Prepare (normalisasi, formula, cek wajib).
/// </summary>
public static class RecordRules
{
    /// <summary>Record baru dengan nilai default: "today" (tanggal), "now" (waktu), atau literal.</summary>
    public static Record NewRecord(DataTableDef table, DateTime now)
    {
        var rec = new Record();
        foreach (var col in table.Columns)
        {
            // Columns without a default stay absent from the record rather than set to null.
            if (string.IsNullOrWhiteSpace(col.Default)) continue;
            // Keywords match case-insensitively, so "Today" and "NOW" work too.
            rec[col.Name] = col.Default.Trim().ToLowerInvariant() switch
            {
                "today" => now.Date,
                "now" => now,
                _ => Values.Normalize(col.Type, col.Default),
            };
        }
        return rec;
    }

    /// <summary>
    /// Merapikan record sebelum disimpan: normalisasi nilai, hitung kolom formula, dan
    /// kembalikan daftar kesalahan bila kolom wajib kosong.
    /// </summary>
    public static List<string> Prepare(DataTableDef table, Record r)
    {
        // Values are normalised before formulas run, so formulas read the normalised values.
        foreach (var col in table.Columns)
            if (r.ContainsKey(col.Name)) r[col.Name] = Values.Normalize(col.Type, r[col.Name]);

        foreach (var col in table.Columns.Where(c => !string.IsNullOrWhiteSpace(c.Formula)))
        {
            // A referenced column that is missing or null counts as 0. Non-numeric text makes
            // Convert.ToDecimal throw.
            var val = Formula.Evaluate(col.Formula!, name =>
                r.TryGetValue(name, out var v) && v is not null
                    ? Convert.ToDecimal(v, CultureInfo.InvariantCulture) : 0m);
            // A formula result always overwrites any value entered in that column. Integer columns
            // use Math.Round's default banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
            r[col.Name] = col.Type == "integer" ? (object)(long)Math.Round(val) : Math.Round(val, 4);
        }

        var errors = new List<string>();
        foreach (var col in table.Columns.Where(c => c.Required))
        {
            var v = r.TryGetValue(col.Name, out var x) ? x : null;
            // This runs after formulas, so a required formula column always passes.
            // Whitespace-only text counts as empty, while 0 and false count as filled.
            if (v is string s && string.IsNullOrWhiteSpace(s) || v is null)
                errors.Add((string.IsNullOrWhiteSpace(col.Label) ? col.Name : col.Label) + " wajib diisi.");
        }
        return errors;
    }
}
