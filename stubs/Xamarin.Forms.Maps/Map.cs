// Stand-in for Xamarin.Forms.Maps' Map: a view of the pins in a region. With no map renderer here,
// moving to a region makes it the visible region at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        private static readonly BindablePropertyKey VisibleRegionPropertyKey =
            BindableProperty.CreateReadOnly(nameof(VisibleRegion), typeof(MapSpan), typeof(Map), null);

        public static readonly BindableProperty VisibleRegionProperty = VisibleRegionPropertyKey.BindableProperty;

        private readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();

        public IList<Pin> Pins => _pins;

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public MapSpan VisibleRegion => (MapSpan)GetValue(VisibleRegionProperty);

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
                throw new ArgumentNullException(nameof(mapSpan));
            SetValue(VisibleRegionPropertyKey, mapSpan);
        }
    }
}
