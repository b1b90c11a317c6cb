using Autofac;

namespace Veldetec.Raldezo.License.Extensions;

public static class ContainerBuilderExtensions
{
    /// <summary>
    /// Registers the licence provider when at least one licence beside the program verifies against
    /// the key; otherwise throws LicenseNotFoundException here, before the container is built.
    /// </summary>
    public static ContainerBuilder RegisterLicense(this ContainerBuilder builder, string key)
    {
        var provider = new CalsaTolerLicenseProvider(key);
        if (!provider.GetLicensedControllers().Any())
            throw new LicenseNotFoundException();

        builder.RegisterInstance(provider).SingleInstance();
        return builder;
    }
}
