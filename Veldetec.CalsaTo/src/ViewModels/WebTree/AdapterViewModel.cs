/*
 * A plain data node: an address string and a list of hub view models, both starting empty.
 */
using Veldetec.CalsaTo.ViewModels.Base;
using System.Collections.Generic;

namespace Veldetec.CalsaTo.ViewModels.WebTree
{
	public class AdapterViewModel : ViewModelBase
	{
		public string Address { get; set; }= string.Empty;
		public List<Eth130ViewModel> Hubs { get; set; } = new();
		public AdapterViewModel() { }
	}
}
