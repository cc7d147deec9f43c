namespace WelreLia.AppData;

/// <summary>
/// Account info: the user plus plan limits (MaxApps / MaxRows) and the
/// current Apps / Rows totals.
/// </summary>
public sealed record AccountInfo(
    string Email,
    string FullName,
    string Plan,
    string PlanLabel,
    int MaxApps,
    int MaxRows,
    int Apps,
    int Rows);
