namespace WelreLia.AppModel;

/// <summary>
/// One choice for a prop: the stored value and the label shown for it. Value is what gets stored
/// in the component's props, while Label is only shown in the Inspector.
/// </summary>
public sealed record PropOption(string Value, string Label);
