using System.Globalization;

namespace WelreLia.AppData;

/// <summary>Satu baris tabel: kamus kolom (tanpa memedulikan besar/kecil huruf) ke nilai.</summary>
public sealed class Record : Dictionary<string, object?>
{
    /// <summary>
    /// Keys compare ignoring case, so "ID" and "id" address the same column.
    /// </summary>
    public Record() : base(StringComparer.OrdinalIgnoreCase) { }

    public Record(IDictionary<string, object?> src) : base(src, StringComparer.OrdinalIgnoreCase) { }

    /// <summary>Kolom sistem id. Null bila belum disimpan.</summary>
    public long? Id
    {
        // Id is converted from whatever numeric value or numeric string is stored. Non-numeric
        // text throws here.
        get => TryGetValue("id", out var v) && v != null ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : null;
        set => this["id"] = value;
    }

    public Record Copy() => new(this);
}
