namespace WelreLia.AppData;

/// <summary>
/// Parameter daftar data: pencarian teks bebas, rentang tanggal (kolom + periode),
/// dan paging.
/// </summary>
public sealed record QueryOptions(
    string? Search = null,
    string? DateColumn = null,
    string? Period = null,
    int Take = 200,
    int Skip = 0);
