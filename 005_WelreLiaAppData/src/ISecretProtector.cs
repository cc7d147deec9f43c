namespace WelreLia.AppData;

/// <summary>Melindungi dan membuka kembali rahasia yang disimpan, mis. password DB.</summary>
public interface ISecretProtector
{
    string Protect(string plain);
    /// <summary>
    /// Reverses Protect.
    /// </summary>
    string Unprotect(string protectedValue);
}
