namespace WelreLia.AppData;

/// <summary>Balasan login/daftar: token sesi dan nama lengkap pengguna.</summary>
public sealed record AuthResult(string Token, string FullName);
