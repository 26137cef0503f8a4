// Stand-in for Xamarin.Essentials' FeatureNotSupportedException: the device can't do what was asked.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message)
            : base(message)
        {
        }
    }
}
