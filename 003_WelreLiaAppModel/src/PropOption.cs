namespace WelreLia.AppModel;

/// <summary>
/// One choice for a prop: the stored value and the label shown for it.
/// </summary>
public sealed record PropOption(string Value, string Label);
