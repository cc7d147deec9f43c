/*
 * Builds SQL text for SQLite, PostgreSQL and MySQL/MariaDB, with values always left as named
 * parameters. SqlDialect.For picks a subclass by kind string, and the shared templates in the base
 * class fill in per-database pieces: identifier quote, id column definition, cast to text and LIKE
 * operator. Every table or column name passes through Quote, which throws for names that fail
 * Names.IsValid. Select and Count share one WHERE builder, so a page and its total always filter
 * the same rows.
 */
using System.Text;

namespace WelreLia.AppModel;

/// <summary>Perilaku jenis basis data yang diketahui perangkat.</summary>
public static class DbKinds
{
    /// <summary>
    /// Kind strings are the keys of Labels and the cases matched by For; Cloud has a label but no
    /// dialect, so For throws for it.
    /// </summary>
    public const string Sqlite = "sqlite";
    public const string Postgres = "postgres";
    public const string MySql = "mysql";
    public const string Cloud = "cloud";

    /// <summary>
    /// Display text per kind, keyed by the constants above.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Labels = new Dictionary<string, string>
    {
        [Sqlite] = "SQLite (file di komputer ini)",
        [Postgres] = "PostgreSQL (server sendiri)",
        [MySql] = "MySQL / MariaDB (server sendiri)",
        [Cloud] = "WelreLia Cloud (akun WelreLia)",
    };
}

/// <summary>
/// SQL per jenis basis data. Nilai tetap berupa parameter (<c>@nama</c>); nama
/// tabel/kolom sudah lewat validasi Names.IsValid, jadi aman dituangkan sebagai tanda kutip.
/// </summary>
public abstract class SqlDialect
{
    /// <summary>Jenis sesuai model (sqlite, postgres, mysql).</summary>
    public abstract string Kind { get; }

    /// <summary>
    /// Identifier quote character: a double quote for SQLite and PostgreSQL, a backtick for MySQL.
    /// </summary>
    protected abstract char Q { get; }
    /// <summary>
    /// "id" is allowed explicitly because Names.IsValid rejects it as reserved. For example,
    /// Quote("harga") gives "harga" in double quotes, or `harga` on MySQL, and an invalid name
    /// throws ArgumentException before any SQL is built.
    /// </summary>
    public string Quote(string name) =>
        Names.IsValid(name) || name == "id" ? $"{Q}{name}{Q}" : throw new ArgumentException($"Nama '{name}' tidak valid untuk SQL.");

    /// <summary>Tipe kolom model → tipe data SQL.</summary>
    public abstract string ColumnType(string type);

    /// <summary>
    /// Definition of the generated primary key column, placed right after the quoted id in CREATE
    /// TABLE.
    /// </summary>
    protected abstract string IdColumn { get; }
    /// <summary>
    /// Cast used by search so LIKE can match numeric and date columns as text.
    /// </summary>
    protected abstract string AsText(string quotedColumn);
    /// <summary>
    /// PostgreSQL overrides this with ILIKE for case-insensitive matching; the others use LIKE.
    /// </summary>
    protected virtual string LikeOp => "LIKE";

    /// <summary>
    /// Only the three SQL kinds map to a dialect; Cloud or any other string throws
    /// ArgumentException.
    /// </summary>
    public static SqlDialect For(string kind) => kind switch
    {
        DbKinds.Sqlite => new SqliteDialect(),
        DbKinds.Postgres => new PostgresDialect(),
        DbKinds.MySql => new MySqlDialect(),
        _ => throw new ArgumentException($"Database '{kind}' tidak punya dialek SQL."),
    };

    /// <summary>Nama kolom milik tabel yang sudah ada; parameter: <c>@t</c>.</summary>
    public abstract string ExistingColumns(string table);

    /// <summary>Susunan tabel; semua kolom nullable agar tambah kolom/memindah data aman.</summary>
    public string CreateTable(string table, DataTableDef def)
    {
        // IF NOT EXISTS makes a repeated call a no-op. For example, a money column harga on
        // PostgreSQL yields "harga" NUMERIC(18,2) NULL after the id column.
        var sb = new StringBuilder($"CREATE TABLE IF NOT EXISTS {Quote(table)} (\n  {Quote("id")} {IdColumn}");
        foreach (var c in def.Columns)
        {
            sb.Append($",\n  {Quote(c.Name)} {ColumnType(c.Type)} NULL");
        }

        sb.Append("\n)");
        return sb.ToString();
    }

    /// <summary>
    /// The new column is NULL, so rows that already exist simply hold null in it.
    /// </summary>
    public string AddColumn(string table, ColumnDef c) =>
        $"ALTER TABLE {Quote(table)} ADD COLUMN {Quote(c.Name)} {ColumnType(c.Type)} NULL";

    /// <summary>Parameter: <c>@q</c> (cari), <c>@take</c>, <c>@skip</c>, <c>@from</c>, <c>@to</c>.</summary>
    public string Select(string table, DataTableDef def, bool search, string? dateColumn, bool period,
        string? orderBy = null, bool ascending = false)
    {
        var sb = new StringBuilder("SELECT " + Quote("id"));
        foreach (var c in def.Columns)
        {
            sb.Append(", ").Append(Quote(c.Name));
        }

        sb.Append(" FROM ").Append(Quote(table));
        sb.Append(Where(def, search, dateColumn, period));
        // orderBy is used only when def has that column, otherwise the id column is used; the
        // default is descending, so the highest ids come first.
        sb.Append(" ORDER BY ").Append(Quote(orderBy != null && def.Column(orderBy) != null ? orderBy : "id"))
            .Append(ascending ? " ASC" : " DESC");
        // The same LIMIT … OFFSET form is valid on all three databases, so paging needs no
        // override.
        sb.Append(" LIMIT @take OFFSET @skip");
        return sb.ToString();
    }

    /// <summary>Jumlah baris sesuai pencarian/periode yg sama dengan <see cref="Select"/> (parameter <c>@q</c>, <c>@from</c>, <c>@to</c>).</summary>
    public string Count(string table, DataTableDef def, bool search, string? dateColumn, bool period) =>
        "SELECT COUNT(*) FROM " + Quote(table) + Where(def, search, dateColumn, period);

    /// <summary>Agregat dalam periode: <c>count</c> (jumlah baris), atau <c>sum|avg|min|max</c> atas <paramref name="column"/>. Parameter <c>@from</c>, <c>@to</c>.</summary>
    public string Aggregate(string table, string func, string? column, string? dateColumn, bool period)
    {
        // Only count, sum, avg, min and max are accepted; the four value functions need a column,
        // while count ignores it and uses COUNT(*).
        var expr = func switch
        {
            "count" => "COUNT(*)",
            "sum" or "avg" or "min" or "max" when column != null => func.ToUpperInvariant() + "(" + Quote(column) + ")",
            _ => throw new ArgumentException("Agregat tidak valid."),
        };
        // Unlike the shared WHERE builder, this does not check that dateColumn exists in a table
        // definition; the filter is added whenever period is set and a date column is given.
        var where = period && dateColumn != null
            ? $" WHERE {Quote(dateColumn)} >= @from AND {Quote(dateColumn)} < @to"
            : "";
        return $"SELECT {expr} FROM {Quote(table)}{where}";
    }

    /// <summary>Parameter: <c>@id</c>.</summary>
    public string FindById(string table, DataTableDef def)
    {
        var cols = string.Join(", ", new[] { Quote("id") }.Concat(def.Columns.Select(c => Quote(c.Name))));
        return $"SELECT {cols} FROM {Quote(table)} WHERE {Quote("id")} = @id";
    }

    /// <summary>Parameter: <c>@p0</c>, <c>@p1</c>, … sesuai jumlah <paramref name="columns"/>.</summary>
    public virtual string Insert(string table, IReadOnlyList<string> columns)
    {
        // With no columns, the row gets only its generated id, and RETURNING hands that id back.
        if (columns.Count == 0)
        {
            return "INSERT INTO " + Quote(table) + " DEFAULT VALUES RETURNING " + Quote("id");
        }

        var cs = string.Join(", ", columns.Select(Quote));
        // Parameters follow column positions, so columns [a, b] produce @p0, @p1, and the caller
        // must bind values in the same order.
        var ps = string.Join(", ", columns.Select((_, i) => "@p" + i));
        return $"INSERT INTO {Quote(table)} ({cs}) VALUES ({ps}) RETURNING {Quote("id")}";
    }

    /// <summary>Parameter: <c>@p0</c>, <c>@p1</c>, … serta <c>@id</c>.</summary>
    public string Update(string table, IReadOnlyList<string> columns)
    {
        // Uses the same @p numbering as Insert, with the row picked by @id.
        var sets = string.Join(", ", columns.Select((c, i) => $"{Quote(c)} = @p{i}"));
        return $"UPDATE {Quote(table)} SET {sets} WHERE {Quote("id")} = @id";
    }

    /// <summary>Parameter: <c>@id</c>.</summary>
    public string Delete(string table) =>
        $"DELETE FROM {Quote(table)} WHERE {Quote("id")} = @id";

    private string Where(DataTableDef def, bool search, string? dateColumn, bool period)
    {
        var parts = new List<string>();
        // Every column, cast to text, is compared with the one @q value. No wildcards are added
        // here, so any % in the pattern must come from the bound value.
        if (search && def.Columns.Count > 0)
        {
            parts.Add("(" + string.Join(" OR ", def.Columns.Select(c => AsText(Quote(c.Name)) + " " + LikeOp + " @q")) + ")");
        }

        // A date column that is not in def is ignored silently, rather than producing SQL that
        // fails.
        if (period && dateColumn != null && def.Column(dateColumn) != null)
        {
            parts.Add(Quote(dateColumn) + " >= @from AND " + Quote(dateColumn) + " < @to");
        }

        // For example, search plus period gives WHERE ("a" LIKE @q OR "b" LIKE @q) AND "d" >=
        // @from AND "d" < @to.
        return parts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
    }
}

/// <summary>SQLite.</summary>
public sealed class SqliteDialect : SqlDialect
{
    public override string Kind => DbKinds.Sqlite;
    protected override char Q => '"';
    /// <summary>
    /// The SQLite mapping maps money to NUMERIC and bool to INTEGER; date, datetime and unknown
    /// types are stored as TEXT.
    /// </summary>
    protected override string IdColumn => "INTEGER PRIMARY KEY AUTOINCREMENT";
    public override string ColumnType(string type) => type switch
    {
        "number" or "money" => "NUMERIC",
        "integer" or "bool" => "INTEGER",
        _ => "TEXT",
    };

    protected override string AsText(string c) => "CAST(" + c + " AS TEXT)";
    public override string ExistingColumns(string table) => "SELECT name FROM pragma_table_info(@t)";
}

/// <summary>PostgreSQL.</summary>
public sealed class PostgresDialect : SqlDialect
{
    public override string Kind => DbKinds.Postgres;
    protected override char Q => '"';
    protected override string IdColumn => "BIGINT GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY";
    public override string ColumnType(string type) => type switch
    {
        "number" => "NUMERIC(18,4)",
        "money" => "NUMERIC(18,2)",
        "integer" => "BIGINT",
        "bool" => "BOOLEAN",
        "date" => "DATE",
        "datetime" => "TIMESTAMP",
        _ => "TEXT",
    };

    protected override string AsText(string c) => "CAST(" + c + " AS TEXT)";
    protected override string LikeOp => "ILIKE";
    /// <summary>
    /// Restricted to current_schema(), so a table with the same name in another schema is not
    /// counted.
    /// </summary>
    public override string ExistingColumns(string table) =>
        "SELECT column_name FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = @t";
}

/// <summary>MySQL dan MariaDB.</summary>
public sealed class MySqlDialect : SqlDialect
{
    public override string Kind => DbKinds.MySql;
    /// <summary>
    /// MySQL quotes identifiers with backticks instead of double quotes.
    /// </summary>
    protected override char Q => '`';
    protected override string IdColumn => "BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY";
    /// <summary>
    /// bool is stored as TINYINT(1), the usual MySQL boolean form.
    /// </summary>
    public override string ColumnType(string type) => type switch
    {
        "number" => "DECIMAL(18,4)",
        "money" => "DECIMAL(18,2)",
        "integer" => "BIGINT",
        "bool" => "TINYINT(1)",
        "date" => "DATE",
        "datetime" => "DATETIME",
        _ => "TEXT",
    };

    /// <summary>
    /// MySQL's CAST takes CHAR as a target, not TEXT.
    /// </summary>
    protected override string AsText(string c) => "CAST(" + c + " AS CHAR)";
    public override string ExistingColumns(string table) =>
        "SELECT column_name FROM information_schema.columns WHERE table_schema = DATABASE() AND table_name = @t";

    /// <summary>
    /// An insert with no columns uses the () VALUES () form. The new id is the result of the
    /// trailing SELECT, not a RETURNING clause.
    /// </summary>
    public override string Insert(string table, IReadOnlyList<string> columns)
    {
        // MySQL tak punya RETURNING — memakai LAST_INSERT_ID() pada perintah yang sama
        if (columns.Count == 0)
            return "INSERT INTO " + Quote(table) + " () VALUES (); SELECT LAST_INSERT_ID()";
        var cs = string.Join(", ", columns.Select(Quote));
        var ps = string.Join(", ", columns.Select((_, i) => "@p" + i));
        return $"INSERT INTO {Quote(table)} ({cs}) VALUES ({ps}); SELECT LAST_INSERT_ID()";
    }
}
