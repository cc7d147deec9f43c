namespace WelreLia.AppModel;

/// <summary>Satu templat di <see cref="AppTemplates.All"/>: kunci, judul, keterangan, dan ikon.</summary>
public sealed record AppTemplateInfo(string Key, string Title, string Description, string Icon);
