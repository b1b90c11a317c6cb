/*
 * Wraps a domain channel for the device tree. Each display property reads straight from the
 * wrapped Channel, and Controllers holds the controller nodes listed under that channel.
 */
using Veldetec.Raldezo.Domain.Devices;
using Veldetec.Raldezo.ECNProtocol.Commands;
using Veldetec.CalsaTo.ViewModels.Base;
using ReactiveUI;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace Veldetec.CalsaTo.ViewModels.WebTree
{
	public class ChannelViewModel: ViewModelBase
	{
		/// <summary>
		/// These are computed getters, so they always show the current Channel values, but they
		/// raise no change notifications when those values change.
		/// </summary>
		public string Name { get => Channel.Name; }
        public int Port { get => Channel.Port; }
		public string IpDestination { get => Channel.IpDestination; }
		public int PortDestination { get => Channel.PortDestination; }
		public int BaudRate { get=> Channel.BaudRate;}
		public int DataLength { get => Channel.DataLength; }
		public int CrcMode { get => Channel.CrcMode; }
		public int StopBitCount { get => Channel.StopBitCount; }
		public Veldetec.Raldezo.Domain.Devices.Channel Channel { get; set; }
		public ObservableCollection<E_CNViewModel> Controllers { get; set; } = new ObservableCollection<E_CNViewModel>();
		public ChannelViewModel(Veldetec.Raldezo.Domain.Devices.Channel channel)
		{
            Channel = channel;
        }

		public override string ToString()
		{
			// Builds a one-line summary. For a channel at 9600 baud with 8 data bits, CRC mode 0
			// and 1 stop bit, the text ends "BoundRate 9600, Data 8 bit, CRC mode 0, 1 stop-bit)".
			return $"{Name} (IP destination {IpDestination}, Port destination {PortDestination}, BoundRate {BaudRate}, " +
				$"Data {DataLength} bit, CRC mode {CrcMode}, {StopBitCount} stop-bit)";
		}
	}
}
