/*
 * Maps icon names to SVG path strings, with a lookup that falls back to a default icon instead of
 * failing.
 */
using System.Collections.Generic;

namespace WelreLia.AppModel;

/// <summary>Nama ikon → path SVG mentah (viewBox 24, stroke).</summary>
public static class AppIcons
{
    /// <summary>
    /// A null name is checked before TryGetValue, which would throw on a null key; null or unknown
    /// names such as "chart2" return the "form" path, so that entry must stay in Paths.
    /// </summary>
    public static string Get(string name) => name != null && Paths.TryGetValue(name, out var svg) ? svg : Paths["form"];

    public static readonly IReadOnlyDictionary<string, string> Paths = new Dictionary<string, string>
    {
        ["form"] = "M5 4h14v16H5z M8 8h8 M8 12h8 M8 16h5",
        ["cart"] = "M3 4h2l2.4 11h11L21 7H6 M9 20a1 1 0 1 0 0.01 0 M18 20a1 1 0 1 0 0.01 0",
        ["box"] = "M21 8l-9-5-9 5 9 5 9-5z M3 8v8l9 5 9-5V8 M12 13v8",
        ["users"] = "M16 20v-2a4 4 0 0 0-8 0v2 M12 11a3 3 0 1 0 0-6 3 3 0 0 0 0 6z M20 20v-1.5a3 3 0 0 0-3-3",
        ["chart"] = "M4 20V10 M10 20V4 M16 20v-7 M22 20H2",
        ["home"] = "M3 11l9-7 9 7 M5 10v10h14V10",
        ["money"] = "M3 7h18v10H3z M12 15a3 3 0 1 0 0-6 3 3 0 0 0 0 6z",
        ["calendar"] = "M4 6h16v14H4z M4 10h16 M8 3v4 M16 3v4",
        ["settings"] = "M12 15a3 3 0 1 0 0-6 3 3 0 0 0 0 6z M19 12h2 M3 12h2 M12 3v2 M12 19v2",
        ["list"] = "M8 6h13 M8 12h13 M8 18h13 M3 6h.01 M3 12h.01 M3 18h.01",
    };
}
