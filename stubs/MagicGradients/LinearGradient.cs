// Stand-in for MagicGradients' LinearGradient and GradientStop: the colours a gradient runs through, in order.
using System.Collections.Generic;
using Xamarin.Forms;

namespace MagicGradients
{
    public class LinearGradient : BindableObject
    {
        public IList<GradientStop> Stops { get; } = new List<GradientStop>();
    }

    public class GradientStop : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(GradientStop), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }
}
