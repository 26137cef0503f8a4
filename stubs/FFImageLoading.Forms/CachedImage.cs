// Stand-in for FFImageLoading's CachedImage: an Image with the loading options the pages set and
// the transformations applied to the loaded image.
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Only stores these options; nothing here loads, caches or transforms an image, unlike
    /// FFImageLoading, whose CachedImage does all three and derives from View rather than Image.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty FadeAnimationEnabledProperty =
            BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);

        public static readonly BindableProperty TransformPlaceholdersProperty =
            BindableProperty.Create(nameof(TransformPlaceholders), typeof(bool), typeof(CachedImage), false);

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public bool FadeAnimationEnabled
        {
            get => (bool)GetValue(FadeAnimationEnabledProperty);
            set => SetValue(FadeAnimationEnabledProperty, value);
        }

        /// <summary>
        /// Shown while Source loads.
        /// </summary>
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        /// <summary>
        /// Whether the Transformations apply to the placeholders too.
        /// </summary>
        public bool TransformPlaceholders
        {
            get => (bool)GetValue(TransformPlaceholdersProperty);
            set => SetValue(TransformPlaceholdersProperty, value);
        }

        public List<ITransformation> Transformations { get; } = new List<ITransformation>();
    }
}
