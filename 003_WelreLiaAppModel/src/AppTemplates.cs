/*
 * Builds ready-made app definitions: `Create` picks one of four builders by key, then names the
 * app and copies that name into the theme's company field. Each builder makes its tables with
 * `Table` and `Col`, then adds screens. Screens are either laid out by hand with `Ctl` and `Stat`,
 * or generated by `FormScreen` from a list of column names. `FormScreen` stacks one input per
 * field down a single column, then places three buttons and a grid beside it. It sizes the grid
 * and the screen from how far down that column reaches. The definitions satisfy the rules
 * `AppValidator` checks, such as a bound table for save/delete buttons and a date column for
 * period-filtered stats.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelreLia.AppModel;

/// <summary>
/// Starter applications a user can pick with one click instead of placing
/// their first controls. Each template sets up its tables, column types,
/// formulas (totals, stock value), screens and button actions.
/// </summary>
public static class AppTemplates
{
    /// <summary>
    /// Keys here match the cases of the switch in `Create`, and titles here are the default app
    /// names used when no name is supplied.
    /// </summary>
    public static readonly IReadOnlyList<AppTemplateInfo> All = new[]
    {
        new AppTemplateInfo("kasir", "Kasir Sederhana",
            "Catat penjualan, harga terisi otomatis dari daftar produk, omzet hari ini & bulan ini.", "cart"),
        new AppTemplateInfo("stok", "Stok Barang",
            "Data barang, stok, harga beli/jual, dan ringkasan nilai stok.", "box"),
        new AppTemplateInfo("pelanggan", "Data Pelanggan",
            "Daftar pelanggan dengan telepon, alamat, dan catatan.", "users"),
        new AppTemplateInfo("kosong", "Aplikasi Kosong",
            "Mulai dari satu layar kosong.", "form"),
    };

    public static AppSchema Create(string key, string name)
    {
        // Any key not listed, including an empty one, falls through to the blank app.
        var app = key switch { "kasir" => Kasir(), "stok" => Stok(), "pelanggan" => Pelanggan(), _ => Kosong() };
        // A blank or whitespace name takes the title of the matching template, or of "kosong" when
        // the key is unknown. For example, ("stok", " ") gives "Stok Barang" and ("xyz", "") gives
        // "Aplikasi Kosong". Any other name is used trimmed, so " Toko " becomes "Toko".
        app.Name = string.IsNullOrWhiteSpace(name) ? All.First(a => a.Key == (All.Any(x => x.Key == key) ? key : "kosong")).Title : name.Trim();
        // The theme's company field always starts equal to the final app name, including the
        // fallback title.
        app.Theme.Company = app.Name;
        return app;
    }

    // ---- Blank --------------------------------------------------------

    static AppSchema Kosong()
    {
        // No tables and no table on the screen, so the screen holds only a heading and a label
        // with nothing bound.
        var app = new AppSchema();
        app.Screens.Add(new ScreenDef
        {
            Id = "beranda", Title = "Beranda", Icon = "home",
            Controls =
            {
                Ctl("heading", 32, 28, 520, 44, ("text", "Selamat datang")),
                Ctl("label", 32, 80, 520, 28, ("text", "Tarik komponen dari kiri ke kanvas ini.")),
            },
        });
        return app;
    }

    // ---- Stock management ---------------------------------------------

    static AppSchema Stok()
    {
        // `nilai_stok` is derived from `stok` and `harga_beli` in the same table. `FormScreen`
        // shows it read-only with an "(otomatis)" caption because it has a formula.
        var barang = Table("barang", "Barang",
            Col("kode", "Kode", "text"),
            Col("nama", "Nama Barang", "text", required: true),
            Col("kategori", "Kategori", "text", options: "Makanan, Minuman, Kebutuhan Rumah, Lainnya"),
            Col("stok", "Stok", "integer", def: "0"),
            Col("harga_beli", "Harga Beli", "money"),
            Col("harga_jual", "Harga Jual", "money"),
            Col("nilai_stok", "Nilai Stok", "money", formula: "stok * harga_beli"));

        var app = new AppSchema { Tables = { barang } };
        // The seven fields use 58-pixel rows: `kode` and `nama` are text boxes, `kategori` is a
        // dropdown because it has options, and the rest are number boxes. Rows start at y=72,
        // 72+7×66=534, and +8 puts the buttons at 542. The grid is then max(400, 542+40−72)=510
        // tall and the screen max(640, 622)=640.
        app.Screens.Add(FormScreen("barang", "Data Barang", "box", barang,
            "Data Barang", new[] { "kode", "nama", "kategori", "stok", "harga_beli", "harga_jual", "nilai_stok" },
            "kode, nama, kategori, stok, harga_jual"));
        // This screen has no table; every stat names its own table and uses period "all", so no
        // date column is needed. The count stat passes a null column.
        app.Screens.Add(new ScreenDef
        {
            Id = "ringkasan", Title = "Ringkasan", Icon = "chart",
            Controls =
            {
                Ctl("heading", 32, 24, 520, 44, ("text", "Ringkasan Stok")),
                Stat(32, 88, "Jumlah jenis barang", "barang", "count", null, "all", null, "number"),
                Stat(272, 88, "Total stok", "barang", "sum", "stok", "all", null, "number"),
                Stat(512, 88, "Nilai stok (harga beli)", "barang", "sum", "nilai_stok", "all", null, "money"),
                Ctl("label", 32, 208, 600, 28, ("text", "Barang dengan stok paling sedikit ada di layar Data Barang (urutkan kolom Stok).")),
            },
        });
        return app;
    }

    // ---- Customers ----------------------------------------------------

    static AppSchema Pelanggan()
    {
        // `aktif` is a bool defaulting to "true", so `FormScreen` renders it as a 28-pixel
        // checkbox whose label goes in "text" rather than "caption".
        var pelanggan = Table("pelanggan", "Pelanggan",
            Col("nama", "Nama", "text", required: true),
            Col("telepon", "Telepon / WhatsApp", "text"),
            Col("alamat", "Alamat", "longtext"),
            Col("catatan", "Catatan", "text"),
            Col("aktif", "Aktif", "bool", def: "true"));

        var app = new AppSchema { Tables = { pelanggan } };
        // Rows: `nama` and `telepon` 58 each (72→138→204), `alamat` longtext 96 (→308), `catatan`
        // 58 (→374), `aktif` checkbox 28 (→410). Buttons land at 418, the grid stays at its 400
        // minimum, and the screen at 640.
        app.Screens.Add(FormScreen("pelanggan", "Pelanggan", "users", pelanggan,
            "Data Pelanggan", new[] { "nama", "telepon", "alamat", "catatan", "aktif" },
            "nama, telepon, alamat, aktif"));
        return app;
    }

    // ---- Simple cashier -----------------------------------------------

    static AppSchema Kasir()
    {
        // `produk` is the lookup source for the cashier dropdown, which names this table and its
        // `nama` column.
        var produk = Table("produk", "Produk",
            Col("nama", "Nama Produk", "text", required: true),
            Col("kategori", "Kategori", "text", options: "Makanan, Minuman, Lainnya"),
            Col("harga", "Harga", "money", required: true));
        // Defaults are stored as strings exactly as given ("today", "1", "Tunai"). `total` is a
        // formula over `qty` and `harga`, so both must be numeric columns for validation to pass.
        var penjualan = Table("penjualan", "Penjualan",
            Col("tanggal", "Tanggal", "date", required: true, def: "today"),
            Col("produk", "Produk", "text", required: true),
            Col("qty", "Jumlah", "integer", required: true, def: "1"),
            Col("harga", "Harga", "money"),
            Col("total", "Total", "money", formula: "qty * harga"),
            Col("bayar", "Pembayaran", "text", options: "Tunai, Transfer, QRIS", def: "Tunai"));

        var app = new AppSchema { Tables = { produk, penjualan } };
        // Built by hand rather than with `FormScreen`, to fit a two-part layout. Setting `Table`
        // to `penjualan` is what lets its bound inputs and Save/Delete buttons pass validation.
        var kasir = new ScreenDef
        {
            Id = "kasir",
            Title = "Kasir",
            Icon = "cart",
            Table = "penjualan",
            Controls =
            {
                Ctl("heading", 24, 16, 400, 44, ("text", "Kasir")),
                // Left column: entry form.
                Ctl("panel", 24, 72, 320, 520),
                Ctl("date", 40, 88, 288, 58, ("caption", "Tanggal"), ("column", "tanggal")),
                Ctl("dropdown", 40, 154, 288, 58, ("caption", "Produk"), ("column", "produk"),
                    ("lookupTable", "produk"), ("lookupColumn", "nama"), ("lookupFill", "harga=harga")),
                Ctl("number", 40, 220, 136, 58, ("caption", "Jumlah"), ("column", "qty"), ("format", "number")),
                Ctl("number", 192, 220, 136, 58, ("caption", "Harga"), ("column", "harga"), ("format", "money")),
                Ctl("number", 40, 286, 288, 58, ("caption", "Total (otomatis)"), ("column", "total"),
                    ("format", "money"), ("readOnly", "yes")),
                Ctl("dropdown", 40, 352, 288, 58, ("caption", "Pembayaran"), ("column", "bayar")),
                Ctl("button", 40, 428, 136, 40, ("text", "Simpan"), ("action", "save"), ("style", "primary")),
                Ctl("button", 192, 428, 136, 40, ("text", "Baru"), ("action", "new"), ("style", "secondary")),
                Ctl("button", 40, 476, 288, 36, ("text", "Hapus transaksi"), ("action", "delete"), ("style", "danger")),
                // KPI cards.
                Stat(368, 72, "Omzet hari ini", "penjualan", "sum", "total", "today", "tanggal", "money"),
                Stat(608, 72, "Transaksi hari ini", "penjualan", "count", null, "today", "tanggal", "number"),
                // Today's transactions.
                Ctl("grid", 368, 184, 600, 408,
                    ("table", "penjualan"), ("columns", "tanggal, produk, qty, harga, total, bayar"),
                    ("search", "yes"), ("period", "today"), ("dateColumn", "tanggal"), ("pageSize", "200")),
            },
        };
        app.Screens.Add(kasir);
        // The product list screen is generated; its three fields give buttons at 72+3×66+8=278, a
        // 400-high grid and a 640-high screen.
        app.Screens.Add(FormScreen("produk", "Produk", "box", produk,
            "Daftar Produk", new[] { "nama", "kategori", "harga" }, "nama, kategori, harga"));
        // Like the stock summary, this screen has no table. Each stat and the grid name
        // `penjualan` and give `tanggal` as the date column, as their non-"all" periods require.
        app.Screens.Add(new ScreenDef
        {
            Id = "laporan", Title = "Laporan", Icon = "chart",
            Controls =
            {
                Ctl("heading", 24, 16, 520, 44, ("text", "Laporan Penjualan")),
                Stat(24, 72, "Omzet hari ini", "penjualan", "sum", "total", "today", "tanggal", "money"),
                Stat(264, 72, "Omzet 7 hari", "penjualan", "sum", "total", "week", "tanggal", "money"),
                Stat(504, 72, "Omzet bulan ini", "penjualan", "sum", "total", "month", "tanggal", "money"),
                Stat(744, 72, "Transaksi bulan ini", "penjualan", "count", null, "month", "tanggal", "number"),
                Ctl("grid", 24, 184, 944, 408,
                    ("table", "penjualan"), ("columns", "tanggal, produk, qty, total, bayar"),
                    ("search", "yes"), ("period", "month"), ("dateColumn", "tanggal"), ("pageSize", "500")),
            },
        });
        return app;
    }

    // ---- Builders -----------------------------------------------------

    /// <summary>One column of controls bound to the given fields of the table, with save/new/delete buttons and a grid.</summary>
    public static ScreenDef FormScreen(string id, string title, string icon, DataTableDef table,
        string heading, IEnumerable<string> fields, string gridColumns)
    {
        // The screen's table is taken from the table definition passed in, so every generated
        // input and button is bound to it.
        var screen = new ScreenDef { Id = id, Title = title, Icon = icon, Table = table.Name };
        screen.Controls.Add(Ctl("heading", 24, 16, 520, 44, ("text", heading)));

        // Running top edge of the next control; each row advances it by its height plus an 8-pixel
        // gap.
        double y = 72;
        foreach (var name in fields)
        {
            // Each field name must exist in the table, since the result is dereferenced without a
            // null check.
            var col = table.Column(name);
            // Order matters. Explicit types win first, so a bool or number column with options
            // still gets a checkbox or number box. Only types not listed, such as "text", become a
            // dropdown when options are set.
            string type = col.Type switch
            {
                "bool" => "checkbox",
                "date" or "datetime" => "date",
                "number" or "money" or "integer" => "number",
                "longtext" => "textbox",
                _ when !string.IsNullOrWhiteSpace(col.Options) => "dropdown",
                _ => "textbox",
            };
            // Heights are 28 for checkboxes, 96 for longtext, and 58 for everything else,
            // including dropdowns and number boxes.
            double h = type == "checkbox" ? 28 : type == "textbox" && col.Type == "longtext" ? 96 : 58;
            var c = Ctl(type, 24, y, 300, h, ("column", col.Name));
            // Checkboxes show their label as "text" beside the box, while other inputs use a
            // "caption".
            if (type == "checkbox") c.Props["text"] = col.Label; else c.Props["caption"] = col.Label;
            // Only the number control carries a format: money columns display as money, and
            // integer or number columns as plain numbers.
            if (type == "number") c.Props["format"] = col.Type == "money" ? "money" : "number";
            if (col.Type == "longtext") c.Props["multiline"] = "yes";
            // Formula columns are computed, so their input is made read-only and labelled
            // "(otomatis)".
            if (!string.IsNullOrWhiteSpace(col.Formula))
            {
                c.Props["readOnly"] = "yes";
                c.Props["caption"] = col.Label + " (otomatis)";
            }
            screen.Controls.Add(c);
            y += h + 8;
        }
        // Adds an extra 8 pixels on top of the last row's gap, giving a 16-pixel space before the
        // buttons.
        y += 8;
        // The three 94-pixel buttons sit at x=24, 127 and 230, spanning the same 300-pixel width
        // as the inputs above.
        screen.Controls.Add(Ctl("button", 24, y, 94, 40, ("text", "Simpan"), ("action", "save"), ("style", "primary")));
        screen.Controls.Add(Ctl("button", 127, y, 94, 40, ("text", "Baru"), ("action", "new"), ("style", "secondary")));
        screen.Controls.Add(Ctl("button", 230, y, 94, 40, ("text", "Hapus"), ("action", "delete"), ("style", "danger")));
        // The grid starts level with the first input at y=72 and reaches 40 pixels below the top
        // of the buttons, but is never shorter than 400.
        screen.Controls.Add(Ctl("grid", 352, 72, 616, Math.Max(400, y + 40 - 72),
            ("table", table.Name), ("columns", gridColumns), ("search", "yes")));
        // The screen extends 80 pixels below the button row and is never less than 640 tall.
        screen.Height = Math.Max(640, y + 80);
        return screen;
    }

    /// <summary>
    /// Columns keep the order given, which is the order the validator and designer see them.
    /// </summary>
    public static DataTableDef Table(string name, string label, params ColumnDef[] cols)
        => new() { Name = name, Label = label, Columns = cols.ToList() };

    public static ColumnDef Col(string name, string label, string type, bool required = false,
        string? options = null, string? formula = null, string? def = null)
        => new() { Name = name, Label = label, Type = type, Required = required, Options = options, Formula = formula, Default = def };

    /// <summary>
    /// Starts from the catalog's defaults for the type at the given position, then overrides the
    /// size. Props are applied in order with the indexer, so a repeated key keeps its last value.
    /// </summary>
    public static ControlDef Ctl(string type, double x, double y, double w, double h, params (string K, string V)[] props)
    {
        var c = ControlCatalog.Create(type, x, y);
        c.W = w;
        c.H = h;
        foreach (var (k, v) in props) c.Props[k] = v;
        return c;
    }

    /// <summary>
    /// Every stat card is 224×96. Horizontal offsets of 240 in the templates leave a 16-pixel gap
    /// between cards.
    /// </summary>
    static ControlDef Stat(double x, double y, string caption, string table, string agg,
        string? col, string period, string? dateCol, string format)
    {
        var c = Ctl("stat", x, y, 224, 96,
            ("caption", caption), ("table", table), ("aggregate", agg), ("period", period), ("format", format));
        // `column` is omitted for counts, and `dateColumn` for the "all" period. The validator
        // only requires them when the aggregate is not "count" or the period is not "all".
        if (col != null) c.Props["column"] = col;
        if (dateCol != null) c.Props["dateColumn"] = dateCol;
        return c;
    }
}
