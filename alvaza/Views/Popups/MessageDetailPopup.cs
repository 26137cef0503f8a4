/*
 * Shows a centred card with four buttons for a chat. Each button passes a fixed choice string to
 * the bound view model's ButtonCommand, so all four actions go through one command that decides
 * what each string means.
 */
using alvaza.ViewModels.Popups;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace alvaza.Views.Popups
{
    /// <summary>
    /// The chat's info menu: each button runs the view model's ButtonCommand with its choice.
    /// </summary>
    public class MessageDetailPopup : PopupPage
    {
        public MessageDetailPopup(MessageDetailPopupViewModel viewModel)
        {
            // The buttons inherit this BindingContext. Their Command bindings resolve against the
            // view model through it.
            BindingContext = viewModel;

            Content = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 15,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Spacing = 15,
                    Padding = 10,
                    Children =
                    {
                        CreateButton("See Profile", "profile"),
                        CreateButton("Mute", "mute"),
                        CreateButton("Report", "report"),
                        CreateButton("Block", "block")
                    }
                }
            };
        }

        /// <summary>
        /// The displayed text and the command parameter are separate strings. For example,
        /// CreateButton("Mute", "mute") shows "Mute" and runs ButtonCommand with "mute". Changing
        /// the text alone does not change what the view model receives.
        /// </summary>
        static Button CreateButton(string text, string choice)
        {
            var button = new Button
            {
                Text = text,
                CommandParameter = choice,
                Style = (Style)Application.Current.Resources["Button"]
            };
            // The binding has no source, so it resolves on the inherited BindingContext. With the
            // view model set in the constructor, it finds ButtonCommand there.
            button.SetBinding(Button.CommandProperty, nameof(MessageDetailPopupViewModel.ButtonCommand));
            return button;
        }
    }
}
