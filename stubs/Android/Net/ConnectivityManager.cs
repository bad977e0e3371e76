// Stand-in for Android.Net.ConnectivityManager and NetworkInfo: the device's network, switched on and off by the device.
using System;
using System.Net;

namespace Android.Net
{
	public partial class ConnectivityManager : Java.Lang.Object
	{
		static readonly ConnectivityManager instance = new ConnectivityManager();
		static volatile bool connected = true;
		// The process's own proxy while online; offline, requests go to a closed local port and fail to connect.
		static readonly IWebProxy onlineProxy = WebRequest.DefaultWebProxy;

		ConnectivityManager()
		{
		}

		internal static ConnectivityManager Instance
		{
			get { return instance; }
		}

		/// <summary>The device's network state (the device's offline / online commands).</summary>
		internal static bool Connected
		{
			get { return connected; }
			set
			{
				connected = value;
				WebRequest.DefaultWebProxy = value ? onlineProxy : new WebProxy("http://localhost:1/");
			}
		}

		/// <summary>The active network, or null when there is none (as Android answers offline).</summary>
		public NetworkInfo ActiveNetworkInfo
		{
			get { return connected ? new NetworkInfo(true) : null; }
		}
	}

	public partial class NetworkInfo : Java.Lang.Object
	{
		readonly bool isConnected;

		internal NetworkInfo(bool isConnected)
		{
			this.isConnected = isConnected;
		}

		public bool IsConnected
		{
			get { return isConnected; }
		}
	}
}
