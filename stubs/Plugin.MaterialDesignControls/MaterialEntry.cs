// Stand-in for Plugin.MaterialDesignControls' MaterialEntry: a labelled Forms Entry, with an optional
// leading icon and a button that shows a password while pressed on.
using System;
using Xamarin.Forms;

namespace Plugin.MaterialDesignControls
{
    public class MaterialEntry : ContentView
    {
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(MaterialEntry), default(string));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MaterialEntry), default(string),
                BindingMode.TwoWay, propertyChanged: OnTextChanged);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(MaterialEntry), false,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).UpdatePassword());

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(MaterialEntry), Keyboard.Default);

        public static readonly BindableProperty ShowPasswordIconIsVisibleProperty =
            BindableProperty.Create(nameof(ShowPasswordIconIsVisible), typeof(bool), typeof(MaterialEntry), false,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).UpdatePassword());

        public static readonly BindableProperty LeadingIconProperty =
            BindableProperty.Create(nameof(LeadingIcon), typeof(string), typeof(MaterialEntry), default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialEntry)bindable).UpdateLeadingIcon());

        private readonly Entry _entry;
        private readonly Image _leadingIcon;
        private readonly ImageButton _showPasswordButton;
        private bool _passwordShown;

        public MaterialEntry()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));

            _leadingIcon = new Image { IsVisible = false, VerticalOptions = LayoutOptions.Center };

            _entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            _entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));

            _showPasswordButton = new ImageButton { AutomationId = "ShowPassword", IsVisible = false };
            _showPasswordButton.Clicked += (sender, e) =>
            {
                _passwordShown = !_passwordShown;
                UpdatePassword();
            };

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    label,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { _leadingIcon, _entry, _showPasswordButton }
                    }
                }
            };
        }

        /// <summary>
        /// Raised whenever Text changes, by typing or by its binding.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        /// <summary>
        /// Shows, for a password, the button that reveals and hides what was typed.
        /// </summary>
        public bool ShowPasswordIconIsVisible
        {
            get => (bool)GetValue(ShowPasswordIconIsVisibleProperty);
            set => SetValue(ShowPasswordIconIsVisibleProperty, value);
        }

        /// <summary>
        /// The image file shown before the text.
        /// </summary>
        public string LeadingIcon
        {
            get => (string)GetValue(LeadingIconProperty);
            set => SetValue(LeadingIconProperty, value);
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (MaterialEntry)bindable;
            entry.TextChanged?.Invoke(entry, new TextChangedEventArgs((string)oldValue, (string)newValue));
        }

        private void UpdatePassword()
        {
            _showPasswordButton.IsVisible = IsPassword && ShowPasswordIconIsVisible;
            _entry.IsPassword = IsPassword && !(_passwordShown && _showPasswordButton.IsVisible);
        }

        private void UpdateLeadingIcon()
        {
            _leadingIcon.Source = string.IsNullOrEmpty(LeadingIcon) ? null : ImageSource.FromFile(LeadingIcon);
            _leadingIcon.IsVisible = !string.IsNullOrEmpty(LeadingIcon);
        }
    }
}
