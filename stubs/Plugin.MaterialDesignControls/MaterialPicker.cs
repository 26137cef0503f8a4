// Stand-in for Plugin.MaterialDesignControls' MaterialPicker: a labelled Forms Picker.
using System.Collections;
using Xamarin.Forms;

namespace Plugin.MaterialDesignControls
{
    public class MaterialPicker : ContentView
    {
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(MaterialPicker), default(string));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(MaterialPicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialPicker)bindable)._link.ItemsSourceChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(MaterialPicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((MaterialPicker)bindable)._link.SelectedItemChanged());

        private readonly PickerLink _link;

        public MaterialPicker()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));

            var picker = new Picker();
            picker.SetBinding(Picker.TitleProperty, new Binding(nameof(LabelText), source: this));
            _link = new PickerLink(this, ItemsSourceProperty, SelectedItemProperty, picker);

            Content = new StackLayout { Spacing = 0, Children = { label, picker } };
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

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }
    }
}
