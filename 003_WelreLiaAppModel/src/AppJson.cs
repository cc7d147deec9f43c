using System.Text.Json;

namespace WelreLia.AppModel;

/// <summary>Format file .welrelia: JSON camelCase.</summary>
public static class AppJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static string Serialize(AppSchema app) => JsonSerializer.Serialize(app, Options);

    /// <summary>JsonException untuk teks yang bukan JSON; InvalidDataException untuk JSON yang bukan aplikasi.</summary>
    public static AppSchema Deserialize(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var app = doc.Deserialize<AppSchema>(Options);
        if (app?.Theme is null || app.Tables is null || app.Screens is null || !HasParts(doc.RootElement))
            throw new InvalidDataException("File ini bukan aplikasi WelreLia.");
        return app;
    }

    // AppSchema starts with its theme and lists filled, so any other JSON object would come back
    // as an empty app: the text itself must hold them.
    static bool HasParts(JsonElement root)
    {
        var names = root.EnumerateObject().Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return names.Contains("theme") && names.Contains("tables") && names.Contains("screens");
    }
}
