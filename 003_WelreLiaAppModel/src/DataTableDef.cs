namespace WelreLia.AppModel;

/// <summary>Satu tabel data aplikasi. Kolom "id" (nomor otomatis) tidak ikut didaftar.</summary>
public sealed class DataTableDef
{
    public string Name { get; set; } = "";
    public string Label { get; set; } = "";
    public List<ColumnDef> Columns { get; set; } = new();

    /// <summary>Kolom bernama <paramref name="name"/> (tanpa memedulikan besar/kecil huruf), atau null.</summary>
    public ColumnDef? Column(string? name) =>
        name is null ? null : Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
}

/// <summary>Satu kolom: tipe (lihat <see cref="ColumnTypes"/>), wajib, pilihan, rumus, dan nilai bawaan.</summary>
public sealed class ColumnDef
{
    public string Name { get; set; } = "";
    public string Label { get; set; } = "";
    public string Type { get; set; } = "text";
    public bool Required { get; set; }
    /// <summary>Pilihan tetap, dipisah koma.</summary>
    public string? Options { get; set; }
    /// <summary>Rumus kolom hitung, mis. <c>qty * harga</c>.</summary>
    public string? Formula { get; set; }
    /// <summary>Nilai bawaan: "today", "now", atau nilai tetap.</summary>
    public string? Default { get; set; }
}
