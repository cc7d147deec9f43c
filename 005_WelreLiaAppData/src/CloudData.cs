using System.Text.Json;

namespace WelreLia.AppData;

/// <summary>An error body holding a list of error messages.</summary>
internal sealed record ApiErrorBody(string[] Errors);

/// <summary>One row of app data: id plus a value per column.</summary>
internal sealed record CloudRow(long Id, Dictionary<string, JsonElement> Data);

/// <summary>App data rows with their total count.</summary>
internal sealed record CloudRows(List<CloudRow> Rows, int Total);
