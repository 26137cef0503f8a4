// Stand-in for Plugin.MaterialDesignControls' MaterialDoublePicker: one label over two Forms Pickers
// side by side, each with its own items and selected item.
using System.Collections;
using Xamarin.Forms;

namespace Plugin.MaterialDesignControls
{
    public class MaterialDoublePicker : ContentView
    {
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(MaterialDoublePicker), default(string));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(MaterialDoublePicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialDoublePicker)bindable)._link.ItemsSourceChanged());

        public static readonly BindableProperty SecondaryItemsSourceProperty =
            BindableProperty.Create(nameof(SecondaryItemsSource), typeof(IList), typeof(MaterialDoublePicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialDoublePicker)bindable)._secondaryLink.ItemsSourceChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(MaterialDoublePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialDoublePicker)bindable)._link.SelectedItemChanged());

        public static readonly BindableProperty SecondarySelectedItemProperty =
            BindableProperty.Create(nameof(SecondarySelectedItem), typeof(object), typeof(MaterialDoublePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialDoublePicker)bindable)._secondaryLink.SelectedItemChanged());

        private readonly PickerLink _link;
        private readonly PickerLink _secondaryLink;

        public MaterialDoublePicker()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));

            var picker = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };
            picker.SetBinding(Picker.TitleProperty, new Binding(nameof(LabelText), source: this));
            _link = new PickerLink(this, ItemsSourceProperty, SelectedItemProperty, picker);

            var secondaryPicker = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };
            secondaryPicker.SetBinding(Picker.TitleProperty, new Binding(nameof(LabelText), source: this));
            _secondaryLink = new PickerLink(this, SecondaryItemsSourceProperty, SecondarySelectedItemProperty, secondaryPicker);

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    label,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { picker, secondaryPicker } }
                }
            };
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IList SecondaryItemsSource
        {
            get => (IList)GetValue(SecondaryItemsSourceProperty);
            set => SetValue(SecondaryItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public object SecondarySelectedItem
        {
            get => GetValue(SecondarySelectedItemProperty);
            set => SetValue(SecondarySelectedItemProperty, value);
        }
    }
}
