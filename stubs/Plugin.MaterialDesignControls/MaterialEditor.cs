// Stand-in for Plugin.MaterialDesignControls' MaterialEditor: a labelled Forms Editor.
using Xamarin.Forms;

namespace Plugin.MaterialDesignControls
{
    public class MaterialEditor : ContentView
    {
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(MaterialEditor), default(string));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MaterialEditor), default(string), BindingMode.TwoWay);

        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(MaterialEditor), int.MaxValue);

        public MaterialEditor()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(nameof(LabelText), source: this));

            var editor = new Editor();
            editor.SetBinding(Editor.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            editor.SetBinding(InputView.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));

            Content = new StackLayout { Spacing = 0, Children = { label, editor } };
        }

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

        /// <summary>
        /// The most characters that can be typed.
        /// </summary>
        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }
    }
}
