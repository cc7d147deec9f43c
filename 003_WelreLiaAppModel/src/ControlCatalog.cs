/*
 * Defines the palette of components an app builder can place on a screen: each ControlSpec carries
 * a type key, icon name, palette group, default width and height, and the PropSpec list the
 * Inspector edits. Create looks a type up in All, copies its size and every non-empty property
 * default into a new ControlDef, and places it at the given coordinates. Shared option arrays feed
 * the Select-kind properties, and small helper methods build the caption, column, font size and
 * color properties repeated across components. IsInput singles out the five components that bind
 * to a column of the screen's table.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelreLia.AppModel;

/// <summary>Satu komponen di palet, plus daftar "properti" yang bisa diatur pembuat aplikasi di panel Inspector.</summary>
public sealed record ControlSpec(string Type, string Label, string Icon, string Group,
                                 double W, double H, string Description, IReadOnlyList<PropSpec> Props)
{
    /// <summary>
    /// Returns the first property whose Key equals the given key by ordinal, case-sensitive
    /// comparison, or null when none matches; keys are unique within each spec in All, so taking
    /// the first never hides a second entry.
    /// </summary>
    public PropSpec? Prop(string key) => Props.FirstOrDefault(p => p.Key == key);
}

/// <summary>
/// Katalog komponen pembuat aplikasi: teks, isian, tombol, komponen tata letak (panel), isian centang,
/// kartu ringkasan otomatis, dan gambar.
/// </summary>
public static class ControlCatalog
{
    // ---- properti umum yang dipakai diberbagai komponen ----
    private static PropSpec Caption(string d) => new("caption", "Judul isian", PropKind.Text, d, Hint: "Teks kecil di atas isian.");
    /// <summary>
    /// Always produces the key "column", so every input component shares that key for its data
    /// binding; the stat card defines its own "column" entry instead, with a TableKey pointing at
    /// its chosen "table" rather than the screen table.
    /// </summary>
    private static PropSpec Col(string label = "Kolom data") => new("column", label, PropKind.Column, Hint: "Kolom tabel layar yang diisi komponen ini.");
    private static PropSpec FontSize(string d) => new("fontSize", "Ukuran huruf", PropKind.Number, d);
    /// <summary>
    /// Color defaults to an empty string, which Create skips, so heading and label start with no
    /// stored color while panel's background "#FFFFFF" and border "#E2E8F0" are written into every
    /// new panel.
    /// </summary>
    private static PropSpec Color(string key, string label, string d = "") => new(key, label, PropKind.Color, d);

    /// <summary>
    /// Linear, case-sensitive scan of All that returns null for an unknown type; the types in All
    /// are distinct, so at most one spec matches.
    /// </summary>
    public static ControlSpec? Get(string type) => All.FirstOrDefault(c => c.Type == type);

    /// <summary>Komponen kotak isian yang terhubung ke kolom data di tabel layar.</summary>
    public static bool IsInput(string type) =>
        type is "textbox" or "number" or "date" or "dropdown" or "checkbox";

    /// <summary>Buat ControlDef dari komponen, set properti default seperti yang ditampilkan di Inspector namun tersimpan.</summary>
    public static ControlDef Create(string type, double x, double y)
    {
        // Unlike Get, an unknown type here is an error: no ControlDef is created and the
        // ArgumentException message carries the type name.
        var spec = Get(type) ?? throw new ArgumentException($"Komponen '{type}' tidak dikenal.");
        // Position comes from the caller and size from the spec, so Create("button", 10, 20)
        // yields a 140×40 control at (10, 20).
        var def = new ControlDef { Type = type, X = x, Y = y, W = spec.W, H = spec.H };
        // Only non-empty defaults are copied, so a property's absence from def.Props stands for
        // its empty default. Tracing Create("button", 10, 20): text="Simpan", action="save" and
        // style="primary" are stored, while target, whose Default is "", is left out. Assignment
        // by key means a later spec entry with a repeated key would overwrite an earlier one.
        foreach (var prop in spec.Props)
        {
            if (prop.Default.Length > 0)
                def.Props[prop.Key] = prop.Default;
        }
        return def;
    }

    // ---- opsi-opsi yang dipakai dropdown di Inspector ----
    private static readonly PropOption[] Aligns = { new("left", "Kiri"), new("center", "Tengah"), new("right", "Kanan") };
    /// <summary>
    /// Bool properties in All store these same "yes"/"no" strings as values, e.g. grid's search
    /// defaults to "yes" and label's bold to "no".
    /// </summary>
    private static readonly PropOption[] YesNo = { new("yes", "Ya"), new("no", "Tidak") };

    /// <summary>Aksi tombol.</summary>
    public static readonly PropOption[] Actions =
    {
        new("save", "Simpan data"),
        new("new", "Data baru (kosongkan form)"),
        new("delete", "Hapus data terpilih"),
        new("refresh", "Muat ulang tabel"),
        new("navigate", "Buka layar lain"),
        new("print", "Cetak layar"),
        new("exit", "Tutup aplikasi"),
    };
    /// <summary>Fungsi rumus/ringkasan</summary>
    public static readonly PropOption[] Aggregates =
    {
        new("count", "Jumlah data"), new("sum", "Total"), new("avg", "Rata-rata"), new("min", "Terkecil"), new("max", "Terbesar"),
    };
    /// <summary>Batas waktu data — penting untuk laporan harian/bulanan.</summary>
    public static readonly PropOption[] Periods =
    {
        new("all", "Semua"), new("today", "Hari ini"), new("week", "7 hari terakhir"), new("month", "Bulan ini"), new("year", "Tahun ini"),
    };
    /// <summary>
    /// The number input and the stat card offer only Formats.Take(2), the number and money entries,
    /// so reordering this array changes which choices they show.
    /// </summary>
    public static readonly PropOption[] Formats = { new("number", "Angka"), new("money", "Rupiah"), new("text", "Teks apa adanya") };

    /// <summary>
    /// Static readonly fields initialize in textual order, so Aligns, Actions, Aggregates, Periods
    /// and Formats must stay declared above All; moved below it, the Options captured here would be
    /// null. Every Group used here is one of the five names in Groups.
    /// </summary>
    public static readonly IReadOnlyList<ControlSpec> All = new[]
    {
        new ControlSpec("heading", "Judul", "heading", "Teks", 320, 40, "Teks besar untuk judul layar.",
            new PropSpec[] { new("text", "Teks", PropKind.Text, "Judul"), FontSize("24"), Color("color", "Warna teks"), new("align", "Rata", PropKind.Select, "left", Options: Aligns) }),
        new ControlSpec("label", "Teks", "text", "Teks", 240, 28, "Teks biasa / keterangan.",
            new PropSpec[] { new("text", "Teks", PropKind.LongText, "Teks"), FontSize("14"), new("bold", "Tebal", PropKind.Bool, "no"), Color("color", "Warna teks"),
                             new("align", "Rata", PropKind.Select, "left", Options: Aligns) }),

        new ControlSpec("textbox", "Isian Teks", "input", "Isian", 280, 58, "Kotak isian teks, terhubung ke kolom data.",
            new PropSpec[] { Caption("Nama"), Col(), new("placeholder", "Petunjuk isian", PropKind.Text), new("multiline", "Banyak baris", PropKind.Bool, "no"), new("readOnly", "Hanya baca", PropKind.Bool, "no") }),
        new ControlSpec("number", "Isian Angka", "number", "Isian", 200, 58, "Isian angka / uang.",
            new PropSpec[] { Caption("Jumlah"), Col(), new("format", "Format", PropKind.Select, "number", Options: Formats.Take(2).ToArray()), new("readOnly", "Hanya baca", PropKind.Bool, "no", Hint: "Ya untuk kolom berumus (mis. total).") }),
        new ControlSpec("date", "Tanggal", "calendar", "Isian", 200, 58, "Pilih tanggal.",
            new PropSpec[] { Caption("Tanggal"), Col() }),
        new ControlSpec("dropdown", "Pilihan", "list", "Isian", 240, 58, "Daftar pilihan tetap atau dari tabel lain.",
            new PropSpec[] { Caption("Kategori"), Col(),
                             new("options", "Pilihan tetap", PropKind.Text, Hint: "Pisahkan koma, mis. Tunai, Transfer, QRIS. Kosong = ikut pilihan kolom."),
                             new("lookupTable", "Ambil dari tabel", PropKind.Table, Hint: "Mis. tabel produk, supaya kasir memilih produk."),
                             new("lookupColumn", "Kolom yang ditampilkan", PropKind.Column, TableKey: "lookupTable"),
                             new("lookupFill", "Isi otomatis", PropKind.Text, Hint: "kolomLayar=kolomTabelLain, pisahkan koma. Mis. harga=harga_jual") }),
        new ControlSpec("checkbox", "Centang", "check", "Isian", 200, 28, "Kotak centang Ya/Tidak.",
            new PropSpec[] { new("text", "Teks", PropKind.Text, "Aktif"), Col() }),

        new ControlSpec("button", "Tombol", "button", "Aksi", 140, 40, "Simpan, hapus, pindah layar, cetak.",
            new PropSpec[] { new("text", "Teks tombol", PropKind.Text, "Simpan"), new("action", "Aksi", PropKind.Select, "save", Options: Actions),
                             new("target", "Layar tujuan", PropKind.Screen, Hint: "Untuk aksi \"Buka layar lain\"."),
                             new("style", "Gaya", PropKind.Select, "primary", Options: new[] { new PropOption("primary","Utama"), new("secondary","Biasa"), new("danger","Bahaya (merah)") }) }),

        new ControlSpec("grid", "Tabel Data", "table", "Data", 560, 360, "Daftar data dari tabel; klik baris untuk diubah di form.",
            new PropSpec[] { new("table", "Tabel", PropKind.Table, Hint: "Kosong = tabel layar."),
                             new("columns", "Kolom ditampilkan", PropKind.Columns, Hint: "Pisahkan koma. Kosong = semua kolom.", TableKey: "table"),
                             new("search", "Kotak cari", PropKind.Bool, "yes"),
                             new("period", "Tampilkan data", PropKind.Select, "all", Options: Periods),
                             new("dateColumn", "Kolom tanggal (untuk periode)", PropKind.Column, TableKey: "table"),
                             new("pageSize", "Baris maksimal", PropKind.Number, "200") }),
        new ControlSpec("stat", "Kartu Ringkasan", "chart", "Data", 220, 96, "Total / jumlah otomatis, mis. omzet hari ini.",
            new PropSpec[] { Caption("Omzet hari ini"), new("table", "Tabel", PropKind.Table), new("aggregate", "Hitung", PropKind.Select, "count", Options: Aggregates), new("column", "Kolom dihitung", PropKind.Column, Hint: "Untuk Total/Rata-rata.", TableKey: "table"),
                             new("period", "Periode", PropKind.Select, "all", Options: Periods), new("dateColumn", "Kolom tanggal", PropKind.Column, TableKey: "table"),
                             new("format", "Format", PropKind.Select, "number", Options: Formats.Take(2).ToArray()), Color("color", "Warna aksen") }),

        new ControlSpec("image", "Gambar", "image", "Tampilan", 160, 120, "Logo atau foto.",
            new PropSpec[] { new("source", "File gambar", PropKind.Image), new("stretch", "Tampilan", PropKind.Select, "uniform", Options: new[] { new PropOption("uniform","Utuh"), new("fill","Penuh (dipotong)") }) }),
        new ControlSpec("panel", "Kotak / Panel", "panel", "Tampilan", 320, 200, "Latar kotak untuk mengelompokkan komponen.",
            new PropSpec[] { Color("background", "Warna latar", "#FFFFFF"), Color("border", "Warna garis", "#E2E8F0"), new("radius", "Sudut bulat", PropKind.Number, "10") }),
    };

    /// <summary>Pengelompokan di palet agar daftarnya tidak panjang.</summary>
    public static readonly IReadOnlyList<string> Groups = new[] { "Teks", "Isian", "Aksi", "Data", "Tampilan" };
}
