using System;

namespace GoogleMobileAds.Api 
{
	// Failed to load ad args.
	public class AdFailedToLoadEventArgs : EventArgs
	{
		// Gets the error message.
		public string Message { get; set; }
	}
}
