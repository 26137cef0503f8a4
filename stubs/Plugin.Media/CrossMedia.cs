// Stand-in for Plugin.Media's CrossMedia: the media plugin of this phone.
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly MediaImplementation Implementation = new MediaImplementation();

        public static IMedia Current => Implementation;
    }
}
