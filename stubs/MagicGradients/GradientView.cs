// Stand-in for MagicGradients' GradientView: a view painted with a gradient.
using Xamarin.Forms;

namespace MagicGradients
{
    /// <summary>
    /// This stub only holds the gradient and paints nothing, unlike MagicGradients, which draws it
    /// with SkiaSharp.
    /// </summary>
    public class GradientView : View
    {
        public static readonly BindableProperty GradientSourceProperty =
            BindableProperty.Create(nameof(GradientSource), typeof(LinearGradient), typeof(GradientView), null);

        public LinearGradient GradientSource
        {
            get => (LinearGradient)GetValue(GradientSourceProperty);
            set => SetValue(GradientSourceProperty, value);
        }
    }
}
