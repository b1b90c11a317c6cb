/*
 * Tree node for an StLan converter. It holds the controllers attached to it and shows the wrapped
 * StLan's name.
 */
using System.Collections.ObjectModel;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.CalsaTo.ViewModels.Base;

namespace Veldetec.CalsaTo.ViewModels.WebTree
{
	public class StLanViewModel : ViewModelBase, IInterfaceConverter
	{
		public ObservableCollection<E_CNViewModel> Controllers { get; set; } = new ObservableCollection<E_CNViewModel>();
		public StLanViewModel() { }
		public StLanViewModel(StLan stLan) => StLan = stLan;

		public string Name => StLan.Name;

		public StLan StLan { get; set; }

		/// <summary>
		/// Returns an empty string when the StLan's name is null.
		/// </summary>
		public override string ToString() => Name ?? "";
	}
}
