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
        var app = JsonSerializer.Deserialize<AppSchema>(json, Options);
        if (app?.Theme is null || app.Tables is null || app.Screens is null)
            throw new InvalidDataException("File ini bukan aplikasi WelreLia.");
        return app;
    }
}
