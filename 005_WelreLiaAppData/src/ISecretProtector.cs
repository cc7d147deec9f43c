namespace WelreLia.AppData;

/// <summary>Melindungi dan membuka kembali rahasia yang disimpan, mis. password DB.</summary>
public interface ISecretProtector
{
    string Protect(string plain);
    /// <summary>
    /// Reverses Protect; null when the value cannot be opened (another user or computer, or damaged).
    /// </summary>
    string? Unprotect(string protectedValue);
}
