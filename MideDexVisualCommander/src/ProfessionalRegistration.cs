/*
 * Checks a professional registration key against a built-in public key, and encrypts the
 * registered name and key for storage. Protect and Unprotect are inverses. Each string is encoded
 * as UTF-16, encrypted with Windows DPAPI under the current user's scope, and kept as Base64 text,
 * so it only reads back under the same Windows user.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using KeyProcessor;

namespace MideDex.VisualCommander {
/// <summary>
/// Holds the Base64 encrypted form of a RegistrationInformation, as produced by Protect.
/// </summary>
public class ProtectedRegistrationInformation
{
    public string name;
    public string key;
}

public class RegistrationInformation
{
    public string name;
    public string key;

    public RegistrationInformation(string name_, string key_)
    {
        name = name_;
        key = key_;
    }
}

class ProfessionalRegistration
{
    public static void Verify(string registrationKey)
    {
        PublicKey publicKey = new PublicKey("53169372113222632310377538592434931148200411561147121017239996958670584855756 61724472288557482714253472297182377552835684805328097283047608158979206176508");
        RegistrationKey.Verify(registrationKey, publicKey);
        // Let exceptions propagate.
    }

    public static ProtectedRegistrationInformation Protect(RegistrationInformation info)
    {
        ProtectedRegistrationInformation protectedInfo = new ProtectedRegistrationInformation();
        protectedInfo.name = ProtectString(info.name);
        protectedInfo.key = ProtectString(info.key);
        return protectedInfo;
    }

    public static RegistrationInformation Unprotect(ProtectedRegistrationInformation info)
    {
        return new RegistrationInformation(
            UnprotectString(info.name),
            UnprotectString(info.key));
    }

    private static string ProtectString(string s)
    {
        return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(s), null, DataProtectionScope.CurrentUser));
    }

    /// <summary>
    /// Throws when the text isn't valid Base64, or when it can't be decrypted under the current
    /// user.
    /// </summary>
    private static string UnprotectString(string s)
    {
        byte[] b = ProtectedData.Unprotect(Convert.FromBase64String(s), null, DataProtectionScope.CurrentUser);
        return Encoding.Unicode.GetString(b);
    }
}

} // namespace
