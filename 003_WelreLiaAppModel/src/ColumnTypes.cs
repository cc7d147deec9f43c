/*
 * Holds the column type keys that the app builder recognises, each mapped to an Indonesian display
 * label, plus checks for a valid type and for the numeric and date families.
 */
namespace WelreLia.AppModel;

/// <summary>Tipe kolom yang dikenal beserta labelnya untuk pembuat aplikasi.</summary>
public static class ColumnTypes
{
    public static readonly IReadOnlyDictionary<string, string> Labels = new Dictionary<string, string>
    {
        ["text"] = "Teks",
        ["longtext"] = "Teks panjang",
        ["number"] = "Angka",
        ["money"] = "Uang (Rp)",
        ["integer"] = "Bilangan bulat",
        ["date"] = "Tanggal",
        ["datetime"] = "Tanggal & jam",
        ["bool"] = "Ya/Tidak",
    };

    /// <summary>
    /// Null-safe, and case-sensitive because the dictionary uses the default comparer, so "Text" is
    /// not valid.
    /// </summary>
    public static bool IsValid(string? type) => type is not null && Labels.ContainsKey(type);

    public static bool IsNumeric(string? type) => type is "number" or "money" or "integer";

    public static bool IsDate(string? type) => type is "date" or "datetime";
}
