using System;

namespace LanmeTra
{
	/// <summary>
	/// The network state the tile layers ask for before they download.
	/// </summary>
	public class NetworkStateReceiver
	{
		/// <summary>
		/// True when a network is connected: with wifiOnly only a wifi network counts.
		/// </summary>
		public static bool IsConnectedInternet(bool wifiOnly)
		{
			return App.HelperOS.IsConnectedInternet(wifiOnly);
		}
	}
}
