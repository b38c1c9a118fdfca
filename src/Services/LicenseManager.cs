using System.Security.Cryptography;
using System.Text;

namespace CALTAZO.Services;

/// <summary>
/// Checks the stored licence key against the stored device id with the same rule as the Système
/// page: the key is MD5(device id + salt), its first 16 hex digits in groups of four.
/// </summary>
public static class LicenseManager
{
    public static bool IsPro()
    {
        string cle = Preferences.Get("Sys_Licence", string.Empty);
        string idDebridage = Preferences.Get("App_Device_ID", string.Empty);
        if (string.IsNullOrEmpty(cle) || string.IsNullOrEmpty(idDebridage)) return false;

        string salt = "LICENCE_SALT_PLACEHOLDER";
        byte[] hash = MD5.HashData(Encoding.ASCII.GetBytes(idDebridage + salt));
        string attendu = Convert.ToHexString(hash).Substring(0, 16);
        return cle.Replace("-", "").ToUpper() == attendu;
    }
}
