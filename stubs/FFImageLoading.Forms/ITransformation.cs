// Stand-in for FFImageLoading's ITransformation: a change applied to an image once it is loaded.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
