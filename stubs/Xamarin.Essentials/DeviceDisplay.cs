// Stand-in for Xamarin.Essentials' DeviceDisplay: the screen is a device that is not here, so
// KeepScreenOn is a plain setting that nothing reads.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
