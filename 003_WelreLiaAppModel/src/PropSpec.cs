using System.Collections.Generic;

namespace WelreLia.AppModel;

/// <summary>Satu properti yang bisa diatur pembuat aplikasi di panel Inspector.</summary>
public sealed record PropSpec(
    string Key,             // nama di dalam JSON komponen
    string Label,           // teks yang tampil di Inspector
    PropKind Kind = PropKind.Text,
    string Default = "",    // nilai awal (e.g. "left", "14")
    string? Hint = null,    // petunjuk kecil
    IReadOnlyList<PropOption>? Options = null,
    string? TableKey = null);
