// Where a banner ad would show. Ads are a service that is not rebuilt here, so this view shows
// none and its AdHeight, which the pages bind their ad row's height to, stays 0.
using Xamarin.Forms;

namespace alvaza.Views
{
    public class BannerAdView : ContentView
    {
        public static readonly BindableProperty AdHeightProperty =
            BindableProperty.Create(nameof(AdHeight), typeof(double), typeof(BannerAdView), 0d);

        public double AdHeight
        {
            get => (double)GetValue(AdHeightProperty);
            set => SetValue(AdHeightProperty, value);
        }
    }
}
