/*
 * Builds the data store for an app from its database settings. The three SQL kinds share
 * SqlDataStore, each with its own provider's connection factory, and Cloud uses CloudDataStore. An
 * unknown kind throws.
 */
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;
using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>Membuat IDataStore sesuai jenis database di pengaturan.</summary>
public static class DataStoreFactory
{
    public static IDataStore Create(AppSchema app, DbSettings db, string appFolder, WelreLiaApi api)
    {
        switch (db.Kind)
        {
            case DbKinds.Sqlite:
                var sqlite = new SqliteConnectionStringBuilder { DataSource = db.SqliteFile(appFolder) }.ToString();
                // The connection string is built once; the lambda makes a new connection each time
                // the store asks for one.
                return new SqlDataStore(db, () => new SqliteConnection(sqlite));
            case DbKinds.Postgres:
                var pg = new NpgsqlConnectionStringBuilder { Host = db.Host, Database = db.Database, Username = db.User, Password = db.Password };
                // A port of 0 is left unset, so the driver's default port applies.
                if (db.Port > 0) pg.Port = db.Port;
                return new SqlDataStore(db, () => new NpgsqlConnection(pg.ToString()));
            case DbKinds.MySql:
                var my = new MySqlConnectionStringBuilder { Server = db.Host, Database = db.Database, UserID = db.User, Password = db.Password };
                if (db.Port > 0) my.Port = (uint)db.Port;
                return new SqlDataStore(db, () => new MySqlConnection(my.ToString()));
            case DbKinds.Cloud:
                return new CloudDataStore(app, api);
            default:
                throw new DataStoreException($"Jenis database '{db.Kind}' tidak dikenal.");
        }
    }
}
