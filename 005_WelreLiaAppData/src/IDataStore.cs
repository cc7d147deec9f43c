using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>
/// Antarmuka data TUNGGAL untuk semua backend (SQLite, PostgreSQL, MySQL).
/// Kontrak OS-agnostik: tidak ada referensi transport (mis. Npipe).
/// Error operasi dilempar sebagai <see cref="DataStoreException"/> dengan pesan siap tampil.
/// </summary>
public interface IDataStore : IAsyncDisposable
{
    /// <summary>
    /// A readable description of the configured database.
    /// </summary>
    string Description { get; }
    Task TestAsync(CancellationToken ct = default);

    /// <summary>Buat/perluas tabel sesuai skema; kembalikan deskripsi perubahan.</summary>
    Task<IReadOnlyList<string>> EnsureSchemaAsync(AppSchema app, CancellationToken ct = default);

    /// <summary>
    /// Total is the number of rows matching the filters before paging. Rows holds one page.
    /// </summary>
    Task<(List<Record> Rows, int Total)> QueryAsync(DataTableDef table, QueryOptions options, CancellationToken ct = default);
    Task<Record?> FindAsync(DataTableDef table, long id, CancellationToken ct = default);
    Task<long> InsertAsync(DataTableDef table, Record record, CancellationToken ct = default);
    /// <summary>
    /// Throws DataStoreException when the id no longer exists. An update with no known columns does
    /// nothing.
    /// </summary>
    Task UpdateAsync(DataTableDef table, long id, Record record, CancellationToken ct = default);
    /// <summary>
    /// Deleting a missing id is not an error.
    /// </summary>
    Task DeleteAsync(DataTableDef table, long id, CancellationToken ct = default);
    /// <summary>
    /// Returns 0 when there is nothing to aggregate.
    /// </summary>
    Task<decimal> AggregateAsync(DataTableDef table, string func, string column, string dateColumn, string period, CancellationToken ct = default);
}
