namespace BraraTor.iOS.Utils
{
	/// <summary>
	/// Códigos con opciones de estado de red
	/// https://developer.xamarin.com/recipes/ios/other_ios/reachability/use_reachability/#The_ReachabilityStatus_Enumeration
	/// https://developer.apple.com/library/ios/samplecode/Reachability/Listings/Reachability_ReachabilityTableViewController_m.html#//apple_ref/doc/uid/DTS40007323-Reachability_ReachabilityTableViewController_m-DontLinkElementID_28
	/// </summary>
	public enum NetworkStatus
	{
		/// <summary>
		/// Declaration order gives the values 0, 1 and 2, so reordering changes any stored or
		/// compared number.
		/// </summary>
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaWiFiNetwork
	}
}
