using UIKit;

namespace BraraTor.iOS.Platform
{
    /// <summary>
    /// Information about the device the app runs on.
    /// </summary>
    public class DeviceInfo
    {
        public string Model
        {
            get { return UIDevice.CurrentDevice.Model; }
        }
    }
}
