namespace WelreLia.AppModel;

/// <summary>
/// Satu aplikasi buatan pengguna: tema, tabel data, dan layar. Disimpan sebagai file
/// .welrelia lewat <see cref="AppJson"/>.
/// </summary>
public sealed class AppSchema
{
    /// <summary>Tetap sepanjang umur aplikasi; pengaturan database dan salinan cloud memakainya.</summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public AppTheme Theme { get; set; } = new();
    public List<DataTableDef> Tables { get; set; } = new();
    public List<ScreenDef> Screens { get; set; } = new();
    /// <summary>Id layar pertama; kosong berarti layar pertama di daftar.</summary>
    public string? StartScreen { get; set; }

    /// <summary>Tabel bernama <paramref name="name"/> (tanpa memedulikan besar/kecil huruf), atau null.</summary>
    public DataTableDef? Table(string? name) =>
        name is null ? null : Tables.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Layar ber-id <paramref name="id"/> (tanpa memedulikan besar/kecil huruf), atau null.</summary>
    public ScreenDef? Screen(string? id) =>
        id is null ? null : Screens.FirstOrDefault(s => string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase));

    /// <summary>Salinan lengkap (lewat JSON), tanpa objek yang dipakai bersama.</summary>
    public AppSchema Clone() => AppJson.Deserialize(AppJson.Serialize(this));
}

/// <summary>Warna dan huruf aplikasi.</summary>
public sealed class AppTheme
{
    public string PrimaryColor { get; set; } = "#E14A0D";
    public string Background { get; set; } = "#F4F6F8";
    public string TextColor { get; set; } = "#1E293B";
    public double FontSize { get; set; } = 14;
    /// <summary>Nama usaha di judul jendela dan menu; kosong berarti nama aplikasi.</summary>
    public string? Company { get; set; }
}
