// Part of the stand-in for Xamarin.Forms' Android platform: the system styles (Device.Styles) that
// Application.SystemResources asks the platform for, with Android's text sizes.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                { Device.Styles.TitleStyleKey, LabelStyle(24) },
                { Device.Styles.SubtitleStyleKey, LabelStyle(16) },
                { Device.Styles.BodyStyleKey, LabelStyle(14) },
                { Device.Styles.CaptionStyleKey, LabelStyle(12) },
                { Device.Styles.ListItemTextStyleKey, LabelStyle(16) },
                { Device.Styles.ListItemDetailTextStyleKey, LabelStyle(14) },
            };
        }

        private static Style LabelStyle(double fontSize)
        {
            return new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } }
            };
        }
    }
}
