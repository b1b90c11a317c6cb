using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Veldetec.Raldezo.License;

/// <summary>
/// Лицензии рядом с программой, чья подпись проверяется открытым ключом key (base64
/// SubjectPublicKeyInfo). A key that cannot be read verifies nothing, so then no licence is listed.
/// </summary>
public class CalsaTolerLicenseProvider
{
    private readonly string _key;

    public CalsaTolerLicenseProvider(string key)
    {
        _key = key;
    }

    /// <summary>
    /// The folder the licence files are read from; beside the program unless a caller says otherwise.
    /// </summary>
    public string Folder { get; init; } = AppContext.BaseDirectory;

    public IEnumerable<CalsaTolerLicense> GetLicensedControllers()
    {
        using var key = ECDsa.Create();
        try
        {
            key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(_key), out _);
        }
        catch (Exception)
        {
            return Array.Empty<CalsaTolerLicense>();
        }

        return Directory.GetFiles(Folder, "*.lic")
            .Select(Read)
            .Where(license => license is not null && Verifies(key, license))
            .Select(license => license!)
            .ToList();
    }

    private static CalsaTolerLicense? Read(string file)
    {
        try
        {
            return JsonSerializer.Deserialize<CalsaTolerLicense>(File.ReadAllText(file));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static bool Verifies(ECDsa key, CalsaTolerLicense license)
    {
        try
        {
            var data = Encoding.UTF8.GetBytes($"{license.SerialNumber}|{license.CreationDate.ToString("O", CultureInfo.InvariantCulture)}");
            return key.VerifyData(data, Convert.FromBase64String(license.Signature), HashAlgorithmName.SHA256);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
