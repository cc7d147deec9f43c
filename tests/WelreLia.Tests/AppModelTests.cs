/*
 * Checks the app model with xUnit: templates that validate and survive JSON round trips, deep
 * cloning and case-insensitive lookups, refusal of non-app JSON, the validator's messages, formula
 * evaluation and parsing, technical names from labels, and period ranges. Each test builds its own
 * data, so the tests share no state.
 */
using System.Text.Json;
using WelreLia.AppModel;

namespace WelreLia.Tests;

public class AppModelTests
{
    [Fact]
    public void EveryTemplateValidatesAndSurvivesAJsonRoundTrip()
    {
        foreach (var t in AppTemplates.All)
        {
            // A blank name makes Create use the template title, which the next assertion checks.
            var app = AppTemplates.Create(t.Key, "  ");
            Assert.Equal(t.Title, app.Name);
            Assert.Empty(AppValidator.Validate(app));
            var json = AppJson.Serialize(app);
            var back = AppJson.Deserialize(json);
            // Comparing the second serialization with the first shows that nothing is lost or
            // reordered in a round trip.
            Assert.Equal(json, AppJson.Serialize(back));
            Assert.Empty(AppValidator.Validate(back));
        }
        Assert.Equal("Aplikasi Kosong", AppTemplates.Create("tidak-ada", "").Name);
    }

    [Fact]
    public void CloneIsDeepAndLookupsIgnoreCase()
    {
        var app = AppTemplates.Create("kasir", "Toko");
        var copy = app.Clone();
        // The copy is edited through upper-case lookups, which also tests that Screen, Table and
        // Column ignore case.
        copy.Screen("KASIR")!.Controls[0].Props["text"] = "Diubah";
        copy.Table("Penjualan")!.Column("QTY")!.Label = "Diubah";
        Assert.Equal(app.Id, copy.Id);
        // The original keeps its values, so the clone copied controls, props and columns rather
        // than sharing them.
        Assert.Equal("Kasir", app.Screen("kasir")!.Controls[0].P("text"));
        Assert.Equal("Jumlah", app.Table("penjualan")!.Column("qty")!.Label);
        Assert.Null(app.Table(null));
        Assert.Null(app.Screen("tidak_ada"));
    }

    [Fact]
    public void AFileThatIsNotAnAppIsRefused()
    {
        // The JSON literal null and an object without app fields give InvalidDataException, while
        // an array or non-JSON text gives a JsonException.
        Assert.Throws<InvalidDataException>(() => AppJson.Deserialize("null"));
        Assert.Throws<InvalidDataException>(() => AppJson.Deserialize("{\"nama\": \"bukan aplikasi\"}"));
        Assert.ThrowsAny<JsonException>(() => AppJson.Deserialize("[1, 2]"));
        Assert.ThrowsAny<JsonException>(() => AppJson.Deserialize("bukan json"));
    }

    [Fact]
    public void ValidatorReportsTheMainFaults()
    {
        var app = AppTemplates.Create("kasir", "Toko");
        var sales = app.Table("penjualan")!;
        // Each fault added below has one expected message: a duplicate name that differs only in
        // case, the unknown type "teks", a formula that uses a text column, a table name that
        // starts with a digit, a 200-pixel screen, and controls with missing or wrong settings.
        sales.Columns.Add(AppTemplates.Col("Qty", "Dua", "integer"));
        sales.Columns.Add(AppTemplates.Col("catatan", "Catatan", "teks"));
        sales.Column("total")!.Formula = "qty * produk";
        app.Tables.Add(AppTemplates.Table("2tabel", "Salah"));
        var kasir = app.Screen("kasir")!;
        kasir.Width = 200;
        kasir.Controls.Add(AppTemplates.Ctl("button", 10, 10, 100, 40, ("action", "navigate")));
        kasir.Controls.Add(AppTemplates.Ctl("textbox", 10, 60, 100, 40, ("column", "tidak_ada")));
        kasir.Controls.Add(AppTemplates.Ctl("stat", 10, 110, 100, 40, ("table", "penjualan"), ("aggregate", "sum"), ("period", "month")));
        kasir.Controls.Add(AppTemplates.Ctl("grid", 10, 160, 100, 40, ("table", "penjualan"), ("columns", "produk, hilang")));
        kasir.Controls.Add(new ControlDef { Type = "video", W = 10, H = 10 });
        var produk = app.Screen("produk")!;
        produk.Table = null;
        app.StartScreen = "hilang";

        var errors = AppValidator.Validate(app);
        Assert.Contains("Tabel 'Penjualan' punya dua kolom bernama 'Qty'.", errors);
        Assert.Contains("Tipe kolom 'Catatan' tidak dikenal.", errors);
        Assert.Contains("Rumus kolom 'Total' memakai 'produk' yang bukan kolom angka di tabel 'Penjualan'.", errors);
        Assert.Contains("Nama teknis tabel 'Salah' tidak valid (huruf kecil, angka, garis bawah; diawali huruf).", errors);
        Assert.Contains("Tabel 'Salah' belum punya kolom.", errors);
        Assert.Contains("Ukuran layar 'Kasir' harus 320–4000 piksel.", errors);
        Assert.Contains("Tombol di layar 'Kasir': pilih layar tujuan.", errors);
        Assert.Contains("Isian Teks di layar 'Kasir': kolom 'tidak_ada' tidak ada di tabel 'penjualan'.", errors);
        Assert.Contains("Kartu Ringkasan di layar 'Kasir': pilih kolom yang dihitung.", errors);
        Assert.Contains("Kartu Ringkasan di layar 'Kasir': pilih kolom tanggal untuk periode.", errors);
        Assert.Contains("Tabel Data di layar 'Kasir': kolom 'hilang' tidak ada.", errors);
        Assert.Contains("Komponen 'video' di layar 'Kasir' tidak dikenal.", errors);
        Assert.Contains("Isian Teks di layar 'Produk' terhubung ke kolom, tapi layar belum memilih tabel.", errors);
        Assert.Contains("Tombol di layar 'Produk': aksi Simpan/Hapus butuh tabel pada layar.", errors);
        Assert.Contains("Layar awal tidak ditemukan.", errors);
        Assert.Contains("Nama aplikasi wajib diisi.", AppValidator.Validate(new AppSchema()));
        Assert.Contains("Aplikasi butuh minimal 1 layar.", AppValidator.Validate(new AppSchema()));
    }

    [Theory]
    [InlineData("2 + 3 * 4", 14)]
    [InlineData("(2 + 3) * 4", 20)]
    [InlineData("10 - 4 - 3", 3)]
    [InlineData("-(1 + 2) * --2", -6)]
    [InlineData("harga * qty - diskon", 950)]
    [InlineData("5 / (qty - 10)", 0)]
    [InlineData(".5 * 4", 2)]
    public void FormulaFollowsPrecedenceAndBrackets(string expression, decimal expected)
    {
        var vars = new Dictionary<string, decimal> { ["harga"] = 100, ["qty"] = 10, ["diskon"] = 50 };
        // Worked cases: 100 * 10 - 50 = 950; -(1 + 2) * --2 = -3 * 2 = -6; and 5 / (qty - 10)
        // divides by zero, yet 0 is expected.
        Assert.Equal(expected, Formula.Evaluate(expression, n => vars[n]));
    }

    [Fact]
    public void FormulaReportsBrokenExpressions()
    {
        // Evaluate throws on a broken expression, while Check returns a message, or null when the
        // expression parses.
        Assert.Throws<FormatException>(() => Formula.Evaluate("2 3", _ => 0));
        Assert.Equal("Kurung tutup ')' kurang.", Formula.Check("(2 + 3"));
        Assert.Equal("Rumus terpotong.", Formula.Check("2 *"));
        Assert.Equal("Karakter '#' tidak dikenal di rumus.", Formula.Check("2 * #"));
        Assert.NotNull(Formula.Check("1.2.3"));
        Assert.Null(Formula.Check("qty * harga"));
        // "2x" yields the identifier x, and identifiers come back in the order they appear.
        Assert.Equal(new[] { "qty", "harga", "x" }, Formula.Identifiers("qty * harga + 2x"));
    }

    [Fact]
    public void NamesFromLabels()
    {
        // Labels become lower-case names with underscores: the accent is dropped, a leading digit
        // gets the "kolom_" prefix, a blank label gives "kolom", and ID becomes id_1.
        Assert.Equal("harga_cafe", Names.From("Harga Café"));
        Assert.Equal("kolom_2024_total", Names.From("2024 total"));
        Assert.Equal("kolom", Names.From("  "));
        Assert.Equal("id_1", Names.From("ID"));
        // Existing names clash regardless of case, so with NAMA and nama_2 taken the next suffix
        // is _3. The 45-character label is cut to 38 characters plus "_2", still a valid name.
        Assert.Equal("nama_3", Names.From("Nama", new[] { "NAMA", "nama_2" }));
        var longName = Names.From(new string('a', 45), new[] { new string('a', 40) });
        Assert.Equal(new string('a', 38) + "_2", longName);
        Assert.True(Names.IsValid(longName));
        Assert.False(Names.IsValid("select"));
    }

    [Fact]
    public void PeriodsAreHalfOpenRangesFromMidnight()
    {
        var now = new DateTime(2026, 3, 10, 18, 45, 0);
        // Each range starts at midnight and excludes its end. Today ends at the next midnight,
        // week covers the six days before today plus today, and month and year run to the first
        // day of the next one. "all" gives no range.
        Assert.Equal((new DateTime(2026, 3, 10), new DateTime(2026, 3, 11)), Periods.Range("today", now));
        Assert.Equal((new DateTime(2026, 3, 4), new DateTime(2026, 3, 11)), Periods.Range("week", now));
        Assert.Equal((new DateTime(2026, 3, 1), new DateTime(2026, 4, 1)), Periods.Range("month", now));
        Assert.Equal((new DateTime(2026, 1, 1), new DateTime(2027, 1, 1)), Periods.Range("year", now));
        Assert.Null(Periods.Range("all", now));
    }
}
