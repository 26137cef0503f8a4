/*
 * Shows a centred white card holding a spinning activity indicator above the given text. Nothing
 * in this popup closes it, so the code that pushed it must also pop it when the work ends.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace alvaza.Views.Popups
{
    /// <summary>
    /// Covers the screen with a spinner and a text while a service call runs; whoever pushed it pops it.
    /// </summary>
    public class LoadingPopup : PopupPage
    {
        /// <summary>
        /// The colour and label style are read from Application.Current.Resources when the popup is
        /// constructed. An application has to exist and define both keys before the first
        /// LoadingPopup is created.
        /// </summary>
        public LoadingPopup(string labelText)
        {
            Content = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 15,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Spacing = 20,
                    Children =
                    {
                        new ActivityIndicator
                        {
                            // The spinner runs from creation, and nothing here stops it. It spins
                            // for as long as the popup is on screen.
                            IsRunning = true,
                            Color = (Color)Application.Current.Resources["HilightColor"],
                            HeightRequest = 50,
                            WidthRequest = 50,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = labelText,
                            Style = (Style)Application.Current.Resources["MessageName"],
                            HorizontalTextAlignment = TextAlignment.Center
                        }
                    }
                }
            };
        }
    }
}
