namespace WelreLia.AppData;

/// <summary>A cloud app as listed, without its schema.</summary>
public sealed record CloudAppSummary(Guid Id, string Name, DateTime UpdatedAt, int Rows);

/// <summary>A cloud app with its schema.</summary>
public sealed record CloudApp(Guid Id, string Name, string SchemaJson, DateTime UpdatedAt);
