/*
 * Keeps one app's rows in WelreLia Cloud through its HTTP API. Each operation runs inside
 * RunAsync, which turns an ApiException into a DataStoreException with the original as
 * InnerException. FindAsync, UpdateAsync and DeleteAsync catch a 404 themselves first, giving
 * null, a specific message or silence. Outgoing values pass through Data, which keeps only the
 * table's defined columns as storable text. Incoming rows pass through Read, which normalises
 * every column by type. EnsureSchemaAsync uploads the whole app, so the app exists in the cloud
 * before rows are used.
 */
using System.Globalization;
using System.Net;
using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>
/// IDataStore di WelreLia Cloud: baris satu aplikasi lewat endpoint /desktop/apps/{id}/rows.
/// Setiap ApiException dijadikan DataStoreException dengan ApiException sebagai InnerException.
/// </summary>
public sealed class CloudDataStore : IDataStore
{
    private readonly Guid appId;
    private readonly WelreLiaApi api;

    public CloudDataStore(AppSchema app, WelreLiaApi api)
    {
        appId = app.Id;
        this.api = api;
    }

    public string Description => "WelreLia Cloud";

    public Task TestAsync(CancellationToken ct = default) => RunAsync(() => api.MeAsync(ct));

    public Task<IReadOnlyList<string>> EnsureSchemaAsync(AppSchema app, CancellationToken ct = default) =>
        RunAsync<IReadOnlyList<string>>(async () =>
        {
            // Rows live under the app, so the cloud must hold this app (and its current tables) first.
            await api.SaveAppAsync(appId, app.Name, AppJson.Serialize(app), ct);
            return Array.Empty<string>();
        });

    public Task<(List<Record> Rows, int Total)> QueryAsync(DataTableDef table, QueryOptions o, CancellationToken ct = default) =>
        RunAsync(async () =>
        {
            // A date range is sent only when DateColumn names a column of the table and
            // Periods.Range returns a range; a null period is passed as "", and "all" gives no
            // range, so no date filter is sent.
            var range = table.Column(o.DateColumn) != null ? Periods.Range(o.Period ?? "", DateTime.Now) : null;
            // A blank search is sent as null and other search text is trimmed; Take is clamped, so
            // 0 becomes 1 and 10000 becomes 5000, and a negative Skip becomes 0.
            var r = await api.QueryRowsAsync(appId, table.Name, new
            {
                search = string.IsNullOrWhiteSpace(o.Search) ? null : o.Search.Trim(),
                dateColumn = range.HasValue ? o.DateColumn : null,
                from = range.HasValue ? Day(range.Value.From) : null,
                to = range.HasValue ? Day(range.Value.To) : null,
                take = Math.Clamp(o.Take, 1, 5000),
                skip = Math.Max(0, o.Skip),
            }, ct);
            return (r.Rows.Select(row => Read(row, table)).ToList(), r.Total);
        });

    public Task<Record?> FindAsync(DataTableDef table, long id, CancellationToken ct = default) =>
        RunAsync(async () =>
        {
            try
            {
                // The cast gives the lambda the result type Record?, so the 404 branch can return
                // null.
                return (Record?)Read(await api.GetRowAsync(appId, table.Name, id, ct), table);
            }
            catch (ApiException ex) when (ex.Status == HttpStatusCode.NotFound)
            {
                return null;
            }
        });

    public Task<long> InsertAsync(DataTableDef table, Record record, CancellationToken ct = default) =>
        RunAsync(() => api.InsertRowAsync(appId, table.Name, Data(table, record), ct));

    public Task UpdateAsync(DataTableDef table, long id, Record record, CancellationToken ct = default) =>
        RunAsync(async () =>
        {
            var data = Data(table, record);
            // As in the SQL store, an update with no known columns does nothing.
            if (data.Count == 0) return 0;
            try
            {
                await api.UpdateRowAsync(appId, table.Name, id, data, ct);
            }
            catch (ApiException ex) when (ex.Status == HttpStatusCode.NotFound)
            {
                // This DataStoreException is not an ApiException, so RunAsync lets it pass with
                // this message instead of the server's.
                throw new DataStoreException("Data sudah tidak ada (mungkin dihapus di komputer lain).", ex);
            }
            // The 0 only gives the lambda a result type for the generic RunAsync; callers get a
            // plain Task.
            return 0;
        });

    public Task DeleteAsync(DataTableDef table, long id, CancellationToken ct = default) =>
        RunAsync(async () =>
        {
            try
            {
                await api.DeleteRowAsync(appId, table.Name, id, ct);
            }
            catch (ApiException ex) when (ex.Status == HttpStatusCode.NotFound)
            {
                // Deleting a missing row is not an error.
            }
            return 0;
        });

    public Task<decimal> AggregateAsync(DataTableDef table, string func, string column, string dateColumn, string period, CancellationToken ct = default) =>
        RunAsync(async () =>
        {
            var range = table.Column(dateColumn) != null ? Periods.Range(period, DateTime.Now) : null;
            // Count needs no column. Any other function needs an existing column, matched
            // case-insensitively and sent with its defined casing; without one it returns zero and
            // makes no request.
            var colName = func == "count" ? null : table.Column(column)?.Name;
            if (func != "count" && colName == null) return decimal.Zero;
            return await api.AggregateAsync(appId, table.Name, new
            {
                func,
                column = colName,
                dateColumn = range.HasValue ? dateColumn : null,
                from = range.HasValue ? Day(range.Value.From) : null,
                to = range.HasValue ? Day(range.Value.To) : null,
            }, ct);
        });

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    /// <summary>
    /// Only the day is sent, formatted with the invariant culture so the local culture cannot
    /// change its digits or separators.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>Nilai kolom yang ada di record, dalam bentuk ramah JSON (tanggal sebagai teks ISO).</summary>
    private static Dictionary<string, object?> Data(DataTableDef table, Record r) =>
        table.Columns.Where(c => r.ContainsKey(c.Name))
            .ToDictionary(c => c.Name, c => Values.ToStorableText(c.Type, Values.Normalize(c.Type, r[c.Name])));

    private static Record Read(CloudRow row, DataTableDef table)
    {
        // The id comes from the server row. Every defined column is then set, normalised from null
        // when the server sent no value, so the record holds a key for each table column.
        var rec = new Record { ["id"] = row.Id };
        foreach (var c in table.Columns)
            rec[c.Name] = Values.Normalize(c.Type, row.Data.TryGetValue(c.Name, out var v) ? v : null);
        return rec;
    }

    /// <summary>
    /// Only ApiException is converted; other exception types propagate unchanged.
    /// </summary>
    private static async Task<T> RunAsync<T>(Func<Task<T>> work)
    {
        try
        {
            return await work();
        }
        catch (ApiException ex)
        {
            throw new DataStoreException(ex.Message, ex);
        }
    }
}
