// Stand-in for FFImageLoading's CircleTransformation: crops the loaded image to a circle.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
