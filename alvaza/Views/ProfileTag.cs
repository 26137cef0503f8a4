/*
 * Lays out a 20 by 20 icon beside a label in a horizontal row. Both are bound to this view's own
 * Icon and Text through source: this, so a page sets or binds those two properties without the
 * tag's BindingContext being involved.
 */
using Xamarin.Forms;

namespace alvaza.Views
{
    /// <summary>
    /// A small icon and text pair on a profile, such as the height or the sign.
    /// </summary>
    public class ProfileTag : ContentView
    {
        /// <summary>
        /// The default is null, so a tag with no icon set shows an empty image slot that still
        /// takes its requested 20 by 20 size.
        /// </summary>
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(ProfileTag), null);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ProfileTag), null);

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ProfileTag()
        {
            var image = new Image { HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.Center };
            // With source: this, the image reads this view's Icon rather than a property of the
            // page's BindingContext.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(Icon), source: this));

            var label = new Label { FontFamily = "Medium", FontSize = 14, VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = { image, label }
            };
        }
    }
}
