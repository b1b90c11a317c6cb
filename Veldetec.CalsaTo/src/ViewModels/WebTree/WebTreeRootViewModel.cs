/*
 * Top node of the device tree: a name plus the converter nodes that implement IInterfaceConverter,
 * such as Eth130ViewModel and StLanViewModel.
 */
using System.Collections.ObjectModel;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.CalsaTo.ViewModels.Base;

namespace Veldetec.CalsaTo.ViewModels.WebTree
{
	public class WebTreeRootViewModel : ViewModelBase
	{
		public string Name { get; set; } = "";
		public ObservableCollection<IInterfaceConverter> InterfaceConverters { get; set; } = new();
	}
}
