/*
 * Thrown by RegisterLicense when no licence file verifies against the key.
 */
namespace Veldetec.Raldezo.License;

public class LicenseNotFoundException : Exception
{
    public LicenseNotFoundException()
        : base("Не найден файл лицензии")
    {
    }
}
