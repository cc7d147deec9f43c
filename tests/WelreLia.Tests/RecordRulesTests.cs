/*
 * Checks RecordRules and Values on the kasir template's sales table. NewRecord fills column
 * defaults from the given time. Prepare normalises values to their column types, recomputes
 * formula columns and returns the required-field messages. Values reads Indonesian-formatted
 * numbers and several date forms, and also accepts JsonElement values.
 */
using System.Text.Json;
using WelreLia.AppData;
using WelreLia.AppModel;

namespace WelreLia.Tests;

public class RecordRulesTests
{
    /// <summary>
    /// Shared by every test here, which builds records from it but never changes its columns.
    /// </summary>
    private static readonly DataTableDef Sales = AppTemplates.Create("kasir", "Toko").Table("penjualan")!;

    [Fact]
    public void NewRecordTakesDefaults()
    {
        // A time with a non-zero hour shows that a date column keeps only the date, while a
        // datetime column defaulting to "NOW" keeps the full value.
        var now = new DateTime(2026, 3, 4, 15, 30, 0);
        var rec = RecordRules.NewRecord(Sales, now);
        Assert.Equal(now.Date, rec["tanggal"]);
        Assert.Equal(1L, rec["qty"]);
        Assert.Equal("Tunai", rec["bayar"]);
        // A column without a default is left out of the record instead of being set to null.
        Assert.False(rec.ContainsKey("produk"));
        Assert.Null(rec.Id);

        var log = AppTemplates.Table("log", "Log", AppTemplates.Col("waktu", "Waktu", "datetime", def: "NOW"));
        Assert.Equal(now, RecordRules.NewRecord(log, now)["waktu"]);
    }

    [Fact]
    public void PrepareNormalisesComputesAndChecksRequired()
    {
        var rec = RecordRules.NewRecord(Sales, DateTime.Now);
        rec["produk"] = "Kopi";
        rec["qty"] = "3";
        rec["harga"] = "Rp 2.500";
        // The preset total is overwritten by the formula: "Rp 2.500" is read as 2500 and "3" as 3,
        // so total = 3 × 2500 = 7500.
        rec["total"] = "999";
        Assert.Empty(RecordRules.Prepare(Sales, rec));
        Assert.Equal(3L, rec["qty"]);
        Assert.Equal(7500m, rec["total"]);

        var empty = new Record { ["produk"] = "   " };
        // A whitespace-only value counts as missing, the messages follow column order, and total
        // is still computed, as 0, even though its inputs are missing.
        Assert.Equal(new[] { "Tanggal wajib diisi.", "Produk wajib diisi.", "Jumlah wajib diisi." }, RecordRules.Prepare(Sales, empty));
        Assert.Equal(0m, empty["total"]);

        // The formula gives 5 / 2 = 2.5, and the integer column stores it as 2L.
        var stock = AppTemplates.Table("t", "T", AppTemplates.Col("a", "A", "number"), AppTemplates.Col("b", "B", "integer", formula: "a / 2"));
        var half = new Record { ["a"] = "5" };
        RecordRules.Prepare(stock, half);
        Assert.Equal(2L, half["b"]);
    }

    [Fact]
    public void ParseDecimalReadsIndonesianNumbers()
    {
        // A dot followed by three digits is read as a thousands separator, yet "2.5" is read as a
        // decimal point, and a comma is always taken as the decimal mark.
        Assert.Equal(1500m, Values.ParseDecimal("1.500"));
        Assert.Equal(2.5m, Values.ParseDecimal("2,5"));
        Assert.Equal(2.5m, Values.ParseDecimal("2.5"));
        Assert.Equal(1500000.75m, Values.ParseDecimal("Rp 1.500.000,75"));
        // Blank input gives null rather than zero, while non-numeric words throw FormatException
        // instead of returning null.
        Assert.Null(Values.ParseDecimal(" "));
        Assert.Throws<FormatException>(() => Values.ParseDecimal("dua"));
    }

    [Fact]
    public void NormalizeConvertsToTheColumnType()
    {
        // Null and blank become null for typed columns, but a text column keeps whitespace as it
        // is.
        Assert.Null(Values.Normalize("money", null));
        Assert.Null(Values.Normalize("number", "  "));
        Assert.Equal("  ", Values.Normalize("text", "  "));
        Assert.Equal(1500m, Values.Normalize("money", "1.500"));
        Assert.Equal(2.5m, Values.Normalize("number", 2.5d));
        Assert.Equal(1500L, Values.Normalize("integer", "1.500"));
        Assert.Equal(7L, Values.Normalize("integer", 7m));
        Assert.Equal(true, Values.Normalize("bool", "true"));
        Assert.Equal(true, Values.Normalize("bool", 1L));
        // A date column drops the time part, a slash date is read day first, and a DateOnly value
        // is also accepted.
        Assert.Equal(new DateTime(2024, 3, 4), Values.Normalize("date", "2024-03-04 10:20:00"));
        Assert.Equal(new DateTime(2024, 4, 3), Values.Normalize("date", "03/04/2024"));
        Assert.Equal(new DateTime(2024, 3, 4, 10, 20, 0), Values.Normalize("datetime", "2024-03-04 10:20:00"));
        Assert.Equal(new DateTime(2024, 3, 4), Values.Normalize("date", new DateOnly(2024, 3, 4)));
        Assert.Equal("12", Values.Normalize("text", 12L));
        Assert.Throws<FormatException>(() => Values.Normalize("money", "dua ribu"));

        // JsonElement inputs are unwrapped by kind, and a JSON null becomes null even for a text
        // column.
        var json = JsonDocument.Parse("""{"n": 12.5, "d": "2024-03-04", "b": true, "x": null}""").RootElement;
        Assert.Equal(12.5m, Values.Normalize("money", json.GetProperty("n")));
        Assert.Equal(new DateTime(2024, 3, 4), Values.Normalize("date", json.GetProperty("d")));
        Assert.Equal(true, Values.Normalize("bool", json.GetProperty("b")));
        Assert.Null(Values.Normalize("text", json.GetProperty("x")));
    }
}
