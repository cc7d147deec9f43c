/*
 * Drives a ScreenController over the kasir template's "kasir" screen, backed by a store built from
 * default DbSettings in a fresh temporary folder. The test wires the controller the way a form
 * would: one callback per input control, refresh callbacks feeding a lookup list and a grid,
 * Status and Changed handlers, and Navigate, Print and Exit delegates. InitAsync must run first;
 * button actions then go through RunActionAsync, whose "action" property selects save, new,
 * delete, navigate, print or exit.
 */
using WelreLia.AppData;
using WelreLia.AppModel;

namespace WelreLia.Tests;

public class ScreenControllerTests
{
    [Fact]
    public async Task KasirScreenRunsItsFormGridAndButtons()
    {
        var app = AppTemplates.Create("kasir", "Toko");
        using var api = new WelreLiaApi();
        var folder = TestDb.NewFolder();
        await using var store = DataStoreFactory.Create(app, new DbSettings(), folder, api);
        await store.EnsureSchemaAsync(app);
        var produk = app.Table("produk")!;
        // A single product is enough for the lookup refresh to return exactly one row.
        await store.InsertAsync(produk, new Record { ["nama"] = "Kopi", ["harga"] = 15000m });

        var screen = app.Screen("kasir")!;
        var live = new ScreenController(app, screen, store, folder);
        var sales = live.Table!;
        // Inputs as ControlFactory registers them: a push shows Current's value, and the input's
        // change event writes back, which a push must not do.
        var shown = new Dictionary<string, string>();
        // Only input controls are bound, each to the sales column named by its "column" property.
        foreach (var c in screen.Controls.Where(c => ControlCatalog.IsInput(c.Type)))
        {
            var col = sales.Column(c.P("column"))!;
            live.RegisterInput(col.Name, () =>
            {
                // Display formats the stored value for the column type; for money that gives text
                // such as "Rp 15.000".
                shown[col.Name] = Values.Display(col, live.Current.GetValueOrDefault(col.Name));
                live.SetValue(col.Name, shown[col.Name]);
            });
        }
        List<Record> grid = [];
        List<Record> lookup = [];
        // The lookup refresh loads every product, while the grid refresh loads only sales whose
        // tanggal falls today.
        live.RegisterRefresh(async () => lookup = (await store.QueryAsync(produk, new QueryOptions())).Rows);
        live.RegisterRefresh(async () => grid = (await store.QueryAsync(sales, new QueryOptions(DateColumn: "tanggal", Period: "today"))).Rows);
        var status = new List<(string Message, bool Error)>();
        live.Status += (m, e) => status.Add((m, e));
        var changes = new List<long?>();
        live.Changed += changes.Add;
        string? navigated = null;
        var printed = 0;
        var exited = 0;
        live.Navigate = id => { navigated = id; return Task.CompletedTask; };
        live.Print = () => printed++;
        live.Exit = () => exited++;
        // Builds a button at a fixed rectangle whose "action" property, plus any extra properties,
        // tells RunActionAsync what to do.
        Task Click(string action, params (string K, string V)[] props) =>
            live.RunActionAsync(AppTemplates.Ctl("button", 0, 0, 10, 10, [("action", action), .. props]));

        // InitAsync loads NewRecord defaults into Current, pushes them to the inputs and runs the
        // refresh callbacks.
        await live.InitAsync();
        Assert.Equal(DateTime.Today, live.Current["tanggal"]);
        Assert.Equal(1L, live.Current["qty"]);
        Assert.Equal("Tunai", shown["bayar"]);
        Assert.False(live.Loading);
        Assert.Equal("Kopi", lookup.Single()["nama"]);

        live.SetValue("produk", "Kopi");
        // Fill copies picked values into Current and pushes them, so harga shows its formatted
        // text.
        live.Fill(new Dictionary<string, object?> { ["harga"] = lookup[0]["harga"] });
        Assert.Equal(15000m, live.Current["harga"]);
        Assert.Equal("Rp 15.000", shown["harga"]);
        live.SetValue("qty", "2");
        // Save prepares the record, so total = 2 × 15000 = 30000, then inserts it, sets Current.Id
        // and refreshes the grid.
        await Click("save");
        Assert.Equal(("Data tersimpan.", false), status[^1]);
        var saved = Assert.IsType<long>(live.Current.Id);
        Assert.Equal(30000m, live.Current["total"]);
        Assert.Equal("Rp 30.000", shown["total"]);
        Assert.Equal(saved, Assert.Single(grid).Id);

        // New clears Current and raises Changed with a null id.
        await Click("new");
        Assert.Null(live.Current.Id);
        Assert.Null(changes[^1]);
        live.SetValue("qty", "dua");
        // An unparseable number makes save throw a DataStoreException rather than report a status
        // message.
        await Assert.ThrowsAsync<DataStoreException>(() => Click("save"));
        live.SetValue("qty", "1");
        // The record is now empty apart from defaults, so save reports the missing-product message
        // as an error and the grid is unchanged.
        await Click("save");
        Assert.Equal(("Produk wajib diisi.", true), status[^1]);
        Assert.Single(grid);
        // Delete without a selected Id only reports an error status.
        await Click("delete");
        Assert.Equal(("Pilih data yang akan dihapus.", true), status[^1]);

        // SelectAsync loads the row into Current and raises Changed with its id.
        await live.SelectAsync(sales, saved);
        Assert.Equal(saved, changes[^1]);
        Assert.Equal("Kopi", live.Current["produk"]);
        await Click("delete");
        Assert.Equal(("Data dihapus.", false), status[^1]);
        Assert.Empty(grid);
        Assert.Null(await store.FindAsync(sales, saved));

        await Click("navigate", ("target", "laporan"));
        await Click("print");
        await Click("exit");
        Assert.Equal(("laporan", 1, 1), (navigated, printed, exited));

        // The "laporan" screen has no table, so save reports an error through Status instead of
        // throwing.
        var report = new ScreenController(app, app.Screen("laporan")!, store, folder);
        report.Status += (m, e) => status.Add((m, e));
        await report.RunActionAsync(AppTemplates.Ctl("button", 0, 0, 10, 10, ("action", "save")));
        Assert.Equal(("Layar ini belum memilih tabel, data tidak bisa disimpan.", true), status[^1]);
    }
}
