/*
 * Runs one SQL store over SQLite, PostgreSQL or MySQL, with a fresh connection for each public
 * operation. Every public method passes a lambda to RunAsync, which opens the connection, runs the
 * lambda and turns technical errors into DataStoreException with the given message. SQL text comes
 * from the dialect chosen once from settings.Kind. Cmd binds named parameters, so the names passed
 * here must match those in the dialect's SQL. Read then maps each row back into a Record.
 */
using System.Data.Common;
using System.Globalization;
using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>Implementasi IDataStore tunggal untuk SQLite / PostgreSQL / MySQL via DbConnection koneksi-per-operasi.</summary>
public sealed class SqlDataStore : IDataStore
{
    private DbSettings settings;
    /// <summary>
    /// RunAsync calls this once per operation, then opens and disposes what it returns, so each
    /// call must give a new connection that is not yet open.
    /// </summary>
    private Func<DbConnection> connect;
    private readonly SqlDialect dialect;

    /// <summary>connect: pabrik satu koneksi BARU (abstraksi transport). Instance ini OS-agnostik.</summary>
    public SqlDataStore(DbSettings settings, Func<DbConnection> connect)
    {
        this.settings = settings;
        this.connect = connect;
        dialect = SqlDialect.For(this.settings.Kind);
    }

    /// <summary>
    /// The description comes straight from the settings and needs no connection.
    /// </summary>
    public string Description => settings.Describe();

    public async Task TestAsync(CancellationToken ct = default)
    {
        await RunAsync(async c =>
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT 1";
            await cmd.ExecuteScalarAsync(ct);
            return 0;
        }, "Tidak bisa terhubung ke database", ct);
    }

    public Task<IReadOnlyList<string>> EnsureSchemaAsync(AppSchema app, CancellationToken ct = default)
    {
        return RunAsync<IReadOnlyList<string>>(async c =>
        {
            var changes = new List<string>();
            // Tables are handled in schema order on one connection. A failure stops the loop, and
            // changes already made stay in the database.
            foreach (var t in app.Tables)
            {
                var name = settings.TableName(t);
                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                await using (var cmd = Cmd(c, dialect.ExistingColumns(name), ("t", name)))
                await using (var rd = await cmd.ExecuteReaderAsync(ct))
                {
                    while (await rd.ReadAsync(ct))
                    {
                        existing.Add(rd.GetString(0));
                    }
                }

                // No columns found means the table is taken to be missing, so it is created whole.
                // Otherwise only missing columns are added; existing columns are never dropped or
                // altered. Example: the database has a,b and the schema has a,b,c, so only c is
                // added.
                if (existing.Count == 0)
                {
                    await ExecAsync(c, dialect.CreateTable(name, t), ct);
                    changes.Add($"Tabel '{name}' dibuat ({t.Columns.Count} kolom).");
                }
                else
                {
                    foreach (var col in t.Columns.Where(i => !existing.Contains(i.Name)))
                    {
                        await ExecAsync(c, dialect.AddColumn(name, col), ct);
                        changes.Add($"Kolom '{col.Name}' ditambahkan ke tabel '{name}'.");
                    }
                }
            }

            return changes;
        }, "Gagal menyiapkan tabel di database", ct);
    }

    public Task<(List<Record> Rows, int Total)> QueryAsync(DataTableDef table, QueryOptions o, CancellationToken ct = default)
    {
        return RunAsync(async c =>
        {
            var name = settings.TableName(table);
            var search = !string.IsNullOrWhiteSpace(o.Search);
            // The period filter applies only when DateColumn names a column of this table.
            // Periods.Range may still return null, which also turns the filter off.
            var range = table.Column(o.DateColumn) != null
                ? Periods.Range(o.Period, DateTime.Now)
                : null;
            List<(string, object?)> ps = [];
            if (search)
                ps.Add(("q", "%" + o.Search.Trim() + "%"));
            if (range.HasValue)
            {
                ps.Add(("from", DateParam(range.Value.From)));
                ps.Add(("to", DateParam(range.Value.To)));
            }

            int total;
            // Total counts every row that matches the filters, not just this page, using the same
            // parameters as the page query.
            await using (var cmd = Cmd(c, dialect.Count(name, table, search, o.DateColumn, range.HasValue), ps.ToArray()))
            {
                total = Convert.ToInt32(await cmd.ExecuteScalarAsync(ct), CultureInfo.InvariantCulture);
            }

            List<Record> rows = [];
            // Page bounds are forced into range: Take 0 becomes 1, Take 9000 becomes 5000, and
            // Skip -3 becomes 0.
            var all = ps.Append(("take", Math.Clamp(o.Take, 1, 5000))).Append(("skip", Math.Max(0, o.Skip))).ToArray();
            await using (var cmd = Cmd(c, dialect.Select(name, table, search, o.DateColumn, range.HasValue, null, false), all))
            await using (var rd = await cmd.ExecuteReaderAsync(ct))
            {
                while (await rd.ReadAsync(ct))
                {
                    rows.Add(Read(rd, table));
                }
            }

            return (rows, total);
        }, "Gagal memuat data", ct);
    }

    public Task<Record?> FindAsync(DataTableDef table, long id, CancellationToken ct = default)
    {
        return RunAsync(async c =>
        {
            await using var cmd = Cmd(c, dialect.FindById(settings.TableName(table), table), ("id", id));
            await using var rd = await cmd.ExecuteReaderAsync(ct);
            return await rd.ReadAsync(ct) ? Read(rd, table) : null;
        }, "Gagal memuat data", ct);
    }

    public Task<long> InsertAsync(DataTableDef table, Record record, CancellationToken ct = default)
    {
        return RunAsync(async c =>
        {
            var cols = table.Columns.Where(col => record.ContainsKey(col.Name)).ToList();
            await using var cmd = Cmd(c, dialect.Insert(settings.TableName(table), cols.Select(x => x.Name).ToList()), Params(cols, record));
            return Convert.ToInt64(await cmd.ExecuteScalarAsync(ct), CultureInfo.InvariantCulture);
        }, "Gagal menyimpan data", ct);
    }

    public Task UpdateAsync(DataTableDef table, long id, Record record, CancellationToken ct = default)
    {
        return RunAsync(async c =>
        {
            var cols = table.Columns.Where(col => record.ContainsKey(col.Name)).ToList();
            // With no known columns in the record, nothing runs and no existence check is made.
            // The 0 returned is only a value for RunAsync's generic result.
            if (cols.Count == 0)
                return 0;
            (string Name, object? Value)[] ps = [.. Params(cols, record), ("id", id)];

            await using var cmd = Cmd(c, dialect.Update(settings.TableName(table), cols.Select(x => x.Name).ToList()), ps);
            // No affected row means the id no longer exists. RunAsync rethrows this
            // DataStoreException unchanged.
            if (await cmd.ExecuteNonQueryAsync(ct) == 0)
                throw new DataStoreException("Data sudah tidak ada (mungkin dihapus di komputer lain).", null);
            return 0;
        }, "Gagal menyimpan data", ct);
    }

    public Task DeleteAsync(DataTableDef table, long id, CancellationToken ct = default)
    {
        return RunAsync(async c =>
        {
            await using var cmd = Cmd(c, dialect.Delete(settings.TableName(table)), ("id", id));
            // The affected-row count is dropped, so deleting an id that is not there raises no
            // error.
            return await cmd.ExecuteNonQueryAsync(ct);
        }, "Gagal menghapus data", ct);
    }

    public Task<decimal> AggregateAsync(DataTableDef table, string func, string column, string dateColumn, string period, CancellationToken ct = default)
    {
        return RunAsync(async c =>
        {
            var range = table.Column(dateColumn) != null ? Periods.Range(period, DateTime.Now) : null;
            // For "count" the column is ignored. For any other function, an unknown column makes
            // the result 0 without a query.
            var colName = func == "count" ? null : table.Column(column)?.Name;
            if (func != "count" && colName == null)
                return decimal.Zero;
            (string Name, object? Value)[] ps = range.HasValue
                ? new (string Name, object? Value)[]
                {
                    ("from", DateParam(range.Value.From)),
                    ("to", DateParam(range.Value.To))
                }
                : Array.Empty<(string Name, object? Value)>();
            await using var cmd = Cmd(c, dialect.Aggregate(settings.TableName(table), func, colName, dateColumn, range.HasValue), ps);
            var r = await cmd.ExecuteScalarAsync(ct);
            // An aggregate over no rows can return NULL, for example SUM, so it is reported as 0.
            return r == null || r is DBNull ? decimal.Zero : Convert.ToDecimal(r, CultureInfo.InvariantCulture);
        }, "Gagal menghitung ringkasan", ct);
    }

    /// <summary>
    /// Nothing needs releasing, because each operation disposes its own connection.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    private object DateParam(DateTime d)
    {
        // SQLite gets dates as year-month-day text; the other kinds get the DateTime itself.
        return settings.Kind == DbKinds.Sqlite ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d;
    }

    /// <summary>Parameter: p0..n dalam urutan kolom record.</summary>
    private (string Name, object? Value)[] Params(List<ColumnDef> cols, Record r)
    {
        // Parameters are named by position in cols, and cols follows the table's column order
        // filtered by the record's keys. Example: columns a,b,c and a record with a,c give p0=a
        // and p1=c. Insert and Update pass the same name list to the dialect, so the placeholders
        // line up.
        return cols.Select((col, i) =>
        {
            object? storable = Values.Normalize(col.Type, r[col.Name]);
            if (settings.Kind == DbKinds.Sqlite)
                storable = Values.ToStorableText(col.Type, storable);
            return ("p" + i, storable);
        }).ToArray();
    }

    private static Record Read(DbDataReader rd, DataTableDef table)
    {
        // Column 0 must be id, and the table's columns must follow in definition order. The
        // dialect's select and find SQL have to return them in that layout.
        var rec = new Record
        {
            ["id"] = Convert.ToInt64(rd.GetValue(0), CultureInfo.InvariantCulture)
        };
        for (var i = 0; i < table.Columns.Count; i++)
        {
            rec[table.Columns[i].Name] = Values.Normalize(table.Columns[i].Type, rd.GetValue(i + 1));
        }

        return rec;
    }

    private static DbCommand Cmd(DbConnection c, string sql, params (string Name, object? Value)[] ps)
    {
        var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        // Each command gets a fixed 30-second timeout.
        cmd.CommandTimeout = 30;
        foreach ((string n, object? v) in ps)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@" + n;
            // A null value is sent as DBNull.Value, which ADO.NET uses for SQL NULL.
            p.Value = v ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        return cmd;
    }

    private static async Task ExecAsync(DbConnection c, string sql, CancellationToken ct)
    {
        await using var cmd = Cmd(c, sql);
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>Jalankan operasi dalam koneksi baru; error teknis (jaringan/DBMS) dijadikan DataStoreException bersahabat.</summary>
    private async Task<T> RunAsync<T>(Func<DbConnection, Task<T>> work, string what, CancellationToken ct)
    {
        try
        {
            // The connection is disposed when the lambda ends or throws.
            await using var c = connect();
            await c.OpenAsync(ct);
            return await work(c);
        }
        catch (DataStoreException)
        {
            // Errors already meant for display, such as the missing-row error from UpdateAsync,
            // pass through without a second prefix.
            throw;
        }
        catch (OperationCanceledException)
        {
            // Cancellation reaches the caller as is, so it is not shown as a database error.
            throw;
        }
        catch (Exception t) when (t is DbException or InvalidOperationException or IOException or TimeoutException or ArgumentException)
        {
            // Only these exception types are wrapped, with the operation's message as a prefix.
            // Any other exception propagates unchanged.
            throw new DataStoreException(what + ": " + t.Message, t);
        }
    }
}
