/*
 * Keeps a Xamarin.Forms map in step with bindable values. Setting Center or Radius runs
 * OnRegionChanged, which moves the map to a span around the center. Assigning MapPins copies that
 * collection's pins into the map's own Pins. When the map reports a new VisibleRegion,
 * OnPropertyChanged copies it into VisibleSpan, whose two-way default carries it back to a bound
 * page model.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace alvaza.Views
{
    /// <summary>
    /// A Map driven by bindings: Center and Radius (km) move the map, MapPins replaces its pins,
    /// and VisibleSpan reports the region the map shows back to the page model.
    /// </summary>
    public class BindableMap : Map
    {
        /// <summary>
        /// Both region properties share one handler, which reads the current values of both. A
        /// Center that arrives while Radius is still its default of 0 is kept, and is applied once
        /// a positive Radius is set.
        /// </summary>
        public static readonly BindableProperty CenterProperty =
            BindableProperty.Create(nameof(Center), typeof(Position), typeof(BindableMap), new Position(0, 0), propertyChanged: OnRegionChanged);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create(nameof(Radius), typeof(double), typeof(BindableMap), 0d, propertyChanged: OnRegionChanged);

        /// <summary>
        /// The handler runs only when a different collection is assigned. Items added to or removed
        /// from the same collection afterwards are not copied to Pins.
        /// </summary>
        public static readonly BindableProperty MapPinsProperty =
            BindableProperty.Create(nameof(MapPins), typeof(ObservableCollection<CustomMapPin>), typeof(BindableMap), null, BindingMode.TwoWay, propertyChanged: OnMapPinsChanged);

        public static readonly BindableProperty VisibleSpanProperty =
            BindableProperty.Create(nameof(VisibleSpan), typeof(MapSpan), typeof(BindableMap), null, BindingMode.TwoWay);

        public Position Center
        {
            get => (Position)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        /// <summary>
        /// In kilometres. A radius of 0 or less does not move the map.
        /// </summary>
        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public ObservableCollection<CustomMapPin> MapPins
        {
            get => (ObservableCollection<CustomMapPin>)GetValue(MapPinsProperty);
            set => SetValue(MapPinsProperty, value);
        }

        public MapSpan VisibleSpan
        {
            get => (MapSpan)GetValue(VisibleSpanProperty);
            set => SetValue(VisibleSpanProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // VisibleRegion changes after MoveToRegion and when the person pans or zooms, so
            // VisibleSpan follows both kinds of change.
            if (propertyName == nameof(VisibleRegion))
            {
                VisibleSpan = VisibleRegion;
            }
        }

        static void OnRegionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (BindableMap)bindable;
            // For example, with Radius 5 the map shows a span reaching 5 km from Center. With 0 or
            // a negative value the current view is left as it is.
            if (map.Radius <= 0)
            {
                return;
            }

            map.MoveToRegion(MapSpan.FromCenterAndRadius(map.Center, Distance.FromKilometers(map.Radius)));
        }

        static void OnMapPinsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = (BindableMap)bindable;
            // The map is cleared first, so that a replacement collection does not leave the
            // previous pins behind. A null collection leaves the map with no pins.
            map.Pins.Clear();
            if (map.MapPins == null)
            {
                return;
            }

            foreach (var pin in map.MapPins)
            {
                map.Pins.Add(pin);
            }
        }
    }
}
