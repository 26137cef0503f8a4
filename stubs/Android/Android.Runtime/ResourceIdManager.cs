// Stand-in for Xamarin.Android's Android.Runtime.ResourceIdManager: the generated Resource classes
// call UpdateIdValues so that library resource ids match the app's. No Android resources are
// compiled here, so there are no ids to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
