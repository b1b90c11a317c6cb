/*
 * Exposes the licensed controllers for binding by copying the provider's list into an observable
 * collection once, at construction. Later changes in the provider are not picked up unless
 * LicensedControllers is replaced.
 */
using Veldetec.Raldezo.License;
using Veldetec.CalsaTo.ViewModels.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Veldetec.CalsaTo.ViewModels
{
    public partial class LicenseListViewModel: ViewModelBase
    {
        [ObservableProperty] private ObservableCollection<CalsaTolerLicense> _licensedControllers;

        private readonly CalsaTolerLicenseProvider _licenseProvider;

        public LicenseListViewModel(CalsaTolerLicenseProvider licenseProvider)
        {
            _licenseProvider = licenseProvider;
            LicensedControllers = new ObservableCollection<CalsaTolerLicense>(_licenseProvider.GetLicensedControllers());
        }
    }
}
