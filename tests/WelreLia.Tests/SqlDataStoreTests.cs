/*
 * Runs the shared StoreJob against SQLite, PostgreSQL and MySQL, and checks that EnsureSchemaAsync
 * creates tables, adds new columns and is a no-op when nothing has changed. It also checks that a
 * failed connection and an unknown store kind both become a DataStoreException, and that a SQLite
 * file path is resolved against the app folder.
 */
using WelreLia.AppData;
using WelreLia.AppModel;

namespace WelreLia.Tests;

public class SqlDataStoreTests
{
    [Theory]
    [InlineData("sqlite")]
    [InlineData("postgres")]
    [InlineData("mysql")]
    public async Task StoreJobRunsOnEachServer(string kind)
    {
        var db = TestDb.Settings(kind);
        // Dropping both tables first makes EnsureSchemaAsync create both kasir tables, so it
        // reports exactly two.
        await TestDb.DropTablesAsync(db, "produk", "penjualan");
        var app = AppTemplates.Create("kasir", "Toko Uji");
        using var api = new WelreLiaApi();
        await using var store = DataStoreFactory.Create(app, db, TestDb.NewFolder(), api);
        await store.TestAsync();

        var created = await store.EnsureSchemaAsync(app);
        Assert.Equal(2, created.Count);
        var sales = app.Table("penjualan")!;
        // A column added to the definition is reported once as added, and a third call returns
        // nothing because the schema already matches.
        sales.Columns.Add(AppTemplates.Col("lunas", "Lunas", "bool"));
        Assert.Equal(new[] { "Kolom 'lunas' ditambahkan ke tabel 'penjualan'." }, await store.EnsureSchemaAsync(app));
        Assert.Empty(await store.EnsureSchemaAsync(app));

        await StoreJob.RunAsync(store, sales);
    }

    [Fact]
    public async Task ServerErrorsAndUnknownKindsBecomeDataStoreException()
    {
        var app = AppTemplates.Create("kasir", "");
        using var api = new WelreLiaApi();
        var wrong = TestDb.Settings("postgres");
        wrong.Password = "salah";
        // Creating the store does not connect, so the bad password only fails in TestAsync.
        var store = DataStoreFactory.Create(app, wrong, TestDb.NewFolder(), api);
        var ex = await Assert.ThrowsAsync<DataStoreException>(() => store.TestAsync());
        Assert.StartsWith("Tidak bisa terhubung ke database", ex.Message);

        // An unknown Kind fails at once inside Create, before any connection is attempted.
        Assert.Throws<DataStoreException>(() => DataStoreFactory.Create(app, new DbSettings { Kind = "oracle" }, ".", api));
    }

    [Fact]
    public async Task SqlitePathResolvesAgainstTheAppFolder()
    {
        var folder = TestDb.NewFolder();
        var app = AppTemplates.Create("pelanggan", null!);
        using var api = new WelreLiaApi();
        await using var store = DataStoreFactory.Create(app, TestDb.Settings("sqlite"), folder, api);
        await store.EnsureSchemaAsync(app);
        // With no SqlitePath the database file is data.db inside the app folder, and a relative
        // SqlitePath is combined with that same folder.
        Assert.True(File.Exists(Path.Combine(folder, "data.db")));

        await using var named = DataStoreFactory.Create(app, new DbSettings { SqlitePath = "toko.db" }, folder, api);
        await named.EnsureSchemaAsync(app);
        Assert.True(File.Exists(Path.Combine(folder, "toko.db")));
    }
}
