// Stand-in for Xamarin.Android's Mono.Android (no Android SDK here): the generated Resource class calls it.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
