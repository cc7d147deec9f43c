using WelreLia.AppModel;

namespace WelreLia.AppData;

/// <summary>
/// Menjalankan satu layar aplikasi: record di form, isian yang menampilkannya, daftar yang
/// dimuat ulang (tabel data, kartu ringkasan, pilihan dari tabel lain), dan aksi tombol.
/// Tanpa WPF: komponen mendaftarkan cara menampilkan dan memuat dirinya.
/// </summary>
public sealed class ScreenController
{
    private readonly Dictionary<string, List<Action>> inputs = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<Func<Task>> refreshes = new();

    public ScreenController(AppSchema app, ScreenDef screen, IDataStore store, string baseFolder)
    {
        Store = store;
        BaseFolder = baseFolder;
        Table = app.Table(screen.Table);
    }

    public IDataStore Store { get; }
    public string BaseFolder { get; }
    /// <summary>Tabel layar, atau null bila layar tanpa tabel.</summary>
    public DataTableDef? Table { get; }
    /// <summary>Record yang sedang tampil di form.</summary>
    public Record Current { get; private set; } = new();
    /// <summary>True selama nilai sedang dituangkan ke isian.</summary>
    public bool Loading { get; private set; }

    /// <summary>Form pindah ke record lain: id-nya, atau null untuk record baru.</summary>
    public event Action<long?>? Changed;
    /// <summary>Pesan untuk bilah status: teks dan apakah itu kesalahan.</summary>
    public event Action<string, bool>? Status;
    public Func<string, Task>? Navigate { get; set; }
    public Action? Exit { get; set; }
    public Action? Print { get; set; }

    /// <summary><paramref name="push"/> menampilkan nilai kolom dari <see cref="Current"/> di isian.</summary>
    public void RegisterInput(string column, Action push)
    {
        if (!inputs.TryGetValue(column, out var list)) inputs[column] = list = new();
        list.Add(push);
    }

    public void RegisterRefresh(Func<Task> load) => refreshes.Add(load);

    /// <summary>Isian diubah pengguna. Diabaikan saat nilai sedang dituangkan (Loading).</summary>
    public void SetValue(string column, object? value)
    {
        if (Loading) return;
        Current[column] = value;
    }

    /// <summary>Isi otomatis dari pilihan tabel lain: simpan tiap nilai dan tampilkan di isiannya.</summary>
    public void Fill(IReadOnlyDictionary<string, object?> values)
    {
        foreach (var (column, value) in values) Current[column] = value;
        Push(values.Keys);
    }

    public void Report(string message, bool error) => Status?.Invoke(message, error);

    /// <summary>Record baru di form, lalu semua daftar dimuat.</summary>
    public async Task InitAsync()
    {
        Show(NewRecord());
        await RefreshAsync();
    }

    /// <summary>Baris tabel data diklik: record tabel layar dimuat ke form.</summary>
    public async Task SelectAsync(DataTableDef table, long id)
    {
        if (Table is null || !string.Equals(table.Name, Table.Name, StringComparison.OrdinalIgnoreCase)) return;
        var rec = await Store.FindAsync(Table, id);
        if (rec is null) Report("Data sudah tidak ada (mungkin dihapus di komputer lain).", true);
        else Show(rec);
    }

    public async Task RunActionAsync(ControlDef button)
    {
        switch (button.P("action"))
        {
            case "save":
                await SaveAsync();
                break;
            case "new":
                Show(NewRecord());
                break;
            case "delete":
                await DeleteAsync();
                break;
            case "refresh":
                await RefreshAsync();
                break;
            case "navigate":
                if (Navigate is not null && button.Has("target")) await Navigate(button.P("target"));
                break;
            case "print":
                Print?.Invoke();
                break;
            case "exit":
                Exit?.Invoke();
                break;
        }
    }

    private async Task SaveAsync()
    {
        if (Table is null)
        {
            Report("Layar ini belum memilih tabel, data tidak bisa disimpan.", true);
            return;
        }

        var rec = Current.Copy();
        List<string> problems;
        try
        {
            problems = RecordRules.Prepare(Table, rec);
        }
        catch (FormatException ex)
        {
            throw new DataStoreException("Isian angka tidak valid. Periksa angka yang diketik.", ex);
        }
        if (problems.Count > 0)
        {
            Report(string.Join(" ", problems), true);
            return;
        }

        if (rec.Id is long id) await Store.UpdateAsync(Table, id, rec);
        else rec.Id = await Store.InsertAsync(Table, rec);
        Show(rec);
        await RefreshAsync();
        Report("Data tersimpan.", false);
    }

    private async Task DeleteAsync()
    {
        if (Table is null)
        {
            Report("Layar ini belum memilih tabel, data tidak bisa dihapus.", true);
            return;
        }
        if (Current.Id is not long id)
        {
            Report("Pilih data yang akan dihapus.", true);
            return;
        }

        await Store.DeleteAsync(Table, id);
        Show(NewRecord());
        await RefreshAsync();
        Report("Data dihapus.", false);
    }

    private Record NewRecord() => Table is null ? new Record() : RecordRules.NewRecord(Table, DateTime.Now);

    private async Task RefreshAsync()
    {
        foreach (var load in refreshes) await load();
    }

    private void Show(Record rec)
    {
        Current = rec;
        Push(inputs.Keys);
        Changed?.Invoke(rec.Id);
    }

    private void Push(IEnumerable<string> columns)
    {
        // A pushed value raises the input's own change event; Loading keeps it from writing back.
        Loading = true;
        try
        {
            foreach (var column in columns.ToList())
                if (inputs.TryGetValue(column, out var list))
                    foreach (var push in list) push();
        }
        finally
        {
            Loading = false;
        }
    }
}
