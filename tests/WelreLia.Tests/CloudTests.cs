/*
 * Starts one in-process web app from CloudStub and shares it among all CloudTests through the
 * xUnit class fixture. Each test drives a WelreLiaApi client against that server: registration and
 * login errors, saving, listing, opening and deleting apps, running the shared StoreJob through a
 * cloud data store, and session errors reaching the store's caller. CloudServer must be started by
 * InitializeAsync before Url or NewAccountAsync are used, which xUnit does before the first test
 * runs. Tests give each account a fresh GUID email, so they never collide on the shared server.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using WelreLia.AppData;
using WelreLia.AppModel;

namespace WelreLia.Tests;

/// <summary>Starts the cloud stand-in from stubs/ on 127.0.0.1 for the cloud tests.</summary>
public sealed class CloudServer : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the operating system choose a free port, and Url reads the bound address back
    /// from server.Urls rather than from this argument.
    /// </summary>
    private readonly WebApplication server = CloudStub.Build(new[] { "--urls", "http://127.0.0.1:0" });
    public string Url => server.Urls.First();

    public Task InitializeAsync() => server.StartAsync();
    public async Task DisposeAsync() => await server.DisposeAsync();

    /// <summary>A client signed in as a new account.</summary>
    public async Task<WelreLiaApi> NewAccountAsync()
    {
        // The base address gets a trailing slash here, while RegisterLoginAndServerMessages passes
        // the bare Url, so both base forms reach the client.
        var api = new WelreLiaApi(Url + "/");
        // The "N" GUID format gives 32 hex digits with no dashes, so every call registers a
        // distinct email and never hits the duplicate-email error.
        await api.RegisterAsync("Bu Sari", Guid.NewGuid().ToString("N") + "@toko.test", "rahasia");
        return api;
    }
}

/// <summary>
/// The primary constructor receives the fixture, so every test in this class shares the same
/// running server.
/// </summary>
public class CloudTests(CloudServer cloud) : IClassFixture<CloudServer>
{
    [Fact]
    public async Task RegisterLoginAndServerMessages()
    {
        using var api = new WelreLiaApi(cloud.Url);
        var email = Guid.NewGuid().ToString("N") + "@toko.test";
        var reg = await api.RegisterAsync("Pak Budi", email, "rahasia");
        Assert.Equal("Pak Budi", reg.FullName);
        // Registering the same email a second time must fail, and ApiException carries the
        // server's message text unchanged.
        var taken = await Assert.ThrowsAsync<ApiException>(() => api.RegisterAsync("Lain", email, "x"));
        Assert.Equal("Email ini sudah terdaftar.", taken.Message);

        // Logging out first means the IsLoggedIn check after the failed login shows that a
        // rejected login leaves no session, instead of showing the earlier registration session.
        api.Logout();
        var wrong = await Assert.ThrowsAsync<ApiException>(() => api.LoginAsync(email, "salah"));
        Assert.Equal("Email atau password salah.", wrong.Message);
        Assert.False(api.IsLoggedIn);
        var login = await api.LoginAsync(email, "rahasia");
        Assert.True(api.IsLoggedIn);
        // A successful login stores its token on the client, and later calls send that token.
        Assert.Equal(login.Token, api.Token);
        Assert.Equal("Pak Budi", api.FullName);
        // Only checks that the call completes without an ApiException.
        await api.ForgotPasswordAsync(email);

        var me = await api.MeAsync();
        Assert.Equal(email, me.Email);
        Assert.Equal("free", me.Plan);
        // A freshly registered account starts on the free plan with no saved apps.
        Assert.Equal(0, me.Apps);
    }

    [Fact]
    public async Task AppsAreSavedListedOpenedAndDeleted()
    {
        using var api = await cloud.NewAccountAsync();
        var app = AppTemplates.Create("stok", "Gudang");
        // The app is sent as its serialized schema under its own Id, so the Id is the key for the
        // later get and delete calls.
        var saved = await api.SaveAppAsync(app.Id, app.Name, AppJson.Serialize(app));
        Assert.Equal("Gudang", saved.Name);
        Assert.Equal(app.Id, Assert.Single(await api.ListAppsAsync()).Id);
        Assert.Equal(1, (await api.MeAsync()).Apps);

        var opened = await api.GetAppAsync(app.Id);
        // Both sides are re-serialized before the comparison, so the check is about the schema
        // content surviving the round trip, not about the raw JSON text.
        Assert.Equal(AppJson.Serialize(app), AppJson.Serialize(AppJson.Deserialize(opened.SchemaJson)));

        await api.DeleteAppAsync(app.Id);
        Assert.Empty(await api.ListAppsAsync());
        var gone = await Assert.ThrowsAsync<ApiException>(() => api.GetAppAsync(app.Id));
        // A missing app surfaces as an ApiException whose Status holds the HTTP status code.
        Assert.Equal(HttpStatusCode.NotFound, gone.Status);
    }

    [Fact]
    public async Task StoreJobRunsOnTheCloud()
    {
        using var api = await cloud.NewAccountAsync();
        var app = AppTemplates.Create("kasir", "Toko Cloud");
        var sales = app.Table("penjualan")!;
        // StoreJob expects the sales table to have a bool column "lunas".
        sales.Columns.Add(AppTemplates.Col("lunas", "Lunas", "bool"));
        await using var store = DataStoreFactory.Create(app, new DbSettings { Kind = DbKinds.Cloud }, ".", api);
        await store.TestAsync();
        // On the cloud store EnsureSchemaAsync returns no messages, yet the app is saved on the
        // server, as the next line checks.
        Assert.Empty(await store.EnsureSchemaAsync(app));
        Assert.Equal("Toko Cloud", Assert.Single(await api.ListAppsAsync()).Name);

        await StoreJob.RunAsync(store, sales);
    }

    [Fact]
    public async Task AnEndedSessionReachesTheStoreCaller()
    {
        using var api = await cloud.NewAccountAsync();
        var app = AppTemplates.Create("pelanggan", "Pelanggan");
        var store = DataStoreFactory.Create(app, new DbSettings { Kind = DbKinds.Cloud }, ".", api);
        await store.EnsureSchemaAsync(app);

        // An unknown token makes the server reject the call, and the store wraps the ApiException,
        // with SessionExpired set, as the InnerException of a DataStoreException.
        api.UseToken("token-lama");
        var stale = await Assert.ThrowsAsync<DataStoreException>(() => store.FindAsync(app.Tables[0], 1));
        Assert.True(Assert.IsType<ApiException>(stale.InnerException).SessionExpired);

        // With no token at all after Logout, the store also reports SessionExpired, and this
        // happens on TestAsync as well as on data calls.
        api.Logout();
        var loggedOut = await Assert.ThrowsAsync<DataStoreException>(() => store.TestAsync());
        Assert.True(Assert.IsType<ApiException>(loggedOut.InnerException).SessionExpired);
    }
}
