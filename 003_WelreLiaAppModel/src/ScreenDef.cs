namespace WelreLia.AppModel;

/// <summary>Satu layar aplikasi: kanvas berukuran tetap berisi komponen.</summary>
public sealed class ScreenDef
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Icon { get; set; } = "form";
    /// <summary>Tabel yang diisi form layar ini (tombol Simpan/Hapus); null bila tanpa tabel.</summary>
    public string? Table { get; set; }
    public double Width { get; set; } = 1000;
    public double Height { get; set; } = 640;
    public string? Background { get; set; }
    public List<ControlDef> Controls { get; set; } = new();
}

/// <summary>Satu komponen di layar: jenis, posisi, ukuran, dan properti teks.</summary>
public sealed class ControlDef
{
    public string Id { get; set; } = NewId();
    public string Type { get; set; } = "";
    public double X { get; set; }
    public double Y { get; set; }
    public double W { get; set; }
    public double H { get; set; }
    public Dictionary<string, string> Props { get; set; } = new();

    /// <summary>Nilai properti, atau "" bila tidak ada.</summary>
    public string P(string key) => Props.TryGetValue(key, out var v) ? v ?? "" : "";

    /// <summary>True bila properti berisi sesuatu selain spasi.</summary>
    public bool Has(string key) => !string.IsNullOrWhiteSpace(P(key));

    public static string NewId() => Guid.NewGuid().ToString("N")[..12];
}
