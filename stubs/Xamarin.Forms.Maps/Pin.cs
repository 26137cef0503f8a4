// Stand-in for Xamarin.Forms.Maps' Pin: a labelled marker at a position; a tap on the marker
// (SendMarkerClick, called by the device) raises MarkerClicked.
using System;

namespace Xamarin.Forms.Maps
{
    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// A person tapped the marker.
        /// </summary>
        public void SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
        }
    }

    public class PinClickedEventArgs : EventArgs
    {
    }
}
