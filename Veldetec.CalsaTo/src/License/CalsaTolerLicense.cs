namespace Veldetec.Raldezo.License;

/// <summary>
/// Лицензия на контроллер: a file "*.lic" beside the program, JSON with SerialNumber, CreationDate
/// and Signature (base64 ECDSA P-256/SHA-256 over "SerialNumber|CreationDate" in ISO 8601).
/// </summary>
public class CalsaTolerLicense
{
    public string SerialNumber { get; set; } = string.Empty;
    public DateTime CreationDate { get; set; }
    public string Signature { get; set; } = string.Empty;
}
