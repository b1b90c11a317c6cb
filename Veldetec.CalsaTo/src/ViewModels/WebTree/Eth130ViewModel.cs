/*
 * View model for an Eth130 converter node. Name and Address read and write the wrapped Eth130
 * directly. Description puts its network and hardware details on one line, and Channels holds the
 * channel nodes under it.
 */
using System.Collections.ObjectModel;
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.CalsaTo.ViewModels.Base;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Veldetec.CalsaTo.ViewModels.WebTree
{
	public class Eth130ViewModel : ViewModelBase, IInterfaceConverter
	{
		public Eth130 Eth130 { get; set; }
		public string Name 
		{ 
			get => Eth130.Name;
			set { Eth130.Name = value; }
		}
		public string Address 
		{ 
			get => Eth130.Address;
			set { Eth130.Address = value; }
		}
		public string Description 
		{ 
			get => $"{Eth130.Name} ({Eth130.Address}, {Eth130.Mask}, {Eth130.Gateway}, " +
				$"MAC: {Eth130.Mac}, firmware {Eth130.Firmware}, s/n {Eth130.SerialNumber})"; 
		}
		public ObservableCollection<ChannelViewModel> Channels { get; set; } = new();

		public Eth130ViewModel(Eth130 eth130) => Eth130 = eth130;

        public Eth130ViewModel(string name, Eth130 eth130) : this(eth130)
        {
            // Goes through the Name setter, so the given name is written into the wrapped Eth130
            // itself.
            Name = name;
        }
    }
	
}
