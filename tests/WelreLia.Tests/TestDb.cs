using System.Data.Common;
using MySqlConnector;
using Npgsql;
using WelreLia.AppData;

namespace WelreLia.Tests;

/// <summary>The test databases that .ci/run prepares: user welrelia, password welrelia, database welrelia_test.</summary>
internal static class TestDb
{
    public static DbSettings Settings(string kind) => kind == "sqlite"
        ? new DbSettings { Kind = kind }
        : new DbSettings { Kind = kind, Host = "127.0.0.1", Database = "welrelia_test", User = "welrelia", Password = "welrelia" };

    public static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "welrelia-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Drops what an earlier run left on a server, so each run starts from no tables.</summary>
    public static async Task DropTablesAsync(DbSettings db, params string[] tables)
    {
        if (db.Kind == "sqlite") return;
        await using DbConnection c = db.Kind == "postgres"
            ? new NpgsqlConnection($"Host={db.Host};Database={db.Database};Username={db.User};Password={db.Password}")
            : new MySqlConnection($"Server={db.Host};Database={db.Database};User ID={db.User};Password={db.Password}");
        await c.OpenAsync();
        foreach (var t in tables)
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "DROP TABLE IF EXISTS " + t;
            await cmd.ExecuteNonQueryAsync();
        }
    }
}
