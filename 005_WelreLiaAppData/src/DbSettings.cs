using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>
/// Pengaturan database satu aplikasi: jenis (<see cref="DbKinds"/>), file SQLite, atau
/// server PostgreSQL / MySQL.
/// </summary>
public sealed class DbSettings
{
    public string Kind { get; set; } = DbKinds.Sqlite;
    /// <summary>Relatif terhadap folder aplikasi; kosong berarti data.db.</summary>
    public string? SqlitePath { get; set; }
    public string Host { get; set; } = "localhost";
    /// <summary>0 berarti port bawaan jenis database.</summary>
    public int Port { get; set; }
    public string Database { get; set; } = "";
    public string User { get; set; } = "";
    public string Password { get; set; } = "";

    /// <summary>Teks singkat untuk status dan catatan ekspor; password tidak pernah ikut.</summary>
    public string Describe() => Kind switch
    {
        DbKinds.Sqlite => "SQLite · " + (string.IsNullOrWhiteSpace(SqlitePath) ? "data.db" : Path.GetFileName(SqlitePath)),
        DbKinds.Cloud => "WelreLia Cloud",
        DbKinds.Postgres or DbKinds.MySql => (Kind == DbKinds.Postgres ? "PostgreSQL" : "MySQL/MariaDB")
            + $" · {Database} di {Host}" + (Port > 0 ? ":" + Port : ""),
        _ => Kind,
    };

    /// <summary>Path file SQLite: <see cref="SqlitePath"/> terhadap folder aplikasi, atau data.db di sana.</summary>
    public string SqliteFile(string appFolder) =>
        Path.Combine(appFolder, string.IsNullOrWhiteSpace(SqlitePath) ? "data.db" : SqlitePath);

    public DbSettings Clone() => (DbSettings)MemberwiseClone();

    /// <summary>Nama tabel di database untuk tabel aplikasi.</summary>
    public string TableName(DataTableDef table) => table.Name;
}
