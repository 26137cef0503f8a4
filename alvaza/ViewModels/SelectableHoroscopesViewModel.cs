/*
 * Keeps twelve zodiac Horoscope objects, each paired with a selected flag, and publishes the
 * objects whose flags are set as SelectedHoroscopes. Each flag property stores its value and
 * raises change notification. The constructor watches all twelve flags with WhenAny, so every
 * change reruns SelectedHoroscopesChanged, which reads the current Horoscope properties into a new
 * list that ToProperty exposes. The Horoscope properties themselves are not watched, so replacing
 * one shows up in SelectedHoroscopes only after some flag next changes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using alvaza.Helpers;
using alvaza.Models;
using ReactiveUI;
using Xamarin.Forms;

namespace alvaza.ViewModels
{
    using Horoscope = alvaza.Models.Horoscope;
    public class SelectableHoroscopesViewModel : ReactiveObject
    {
        /// <summary>
        /// Each sign is a separate instance whose Name is the only value set here; field
        /// initializers run before the constructor body, so these objects exist when the first list
        /// is built.
        /// </summary>
        private Horoscope aquarius = new Horoscope { Name = "Aquarius" };
        private Horoscope aries = new Horoscope { Name = "Aries" };
        private Horoscope cancer = new Horoscope { Name = "Cancer" };
        private Horoscope capricorn = new Horoscope { Name = "Capricorn" };
        private Horoscope gemini = new Horoscope { Name = "Gemini" };
        private Horoscope leo = new Horoscope { Name = "Leo" };
        private Horoscope libra = new Horoscope { Name = "Libra" };
        private Horoscope pisces = new Horoscope { Name = "Pisces" };
        private Horoscope sagittarius = new Horoscope { Name = "Sagittarius" };
        private Horoscope scorpio = new Horoscope { Name = "Scorpio" };
        private Horoscope taurus = new Horoscope { Name = "Taurus" };
        private Horoscope virgo = new Horoscope { Name = "Virgo" };

        /// <summary>
        /// All twelve flags start true, so the first list built holds every sign, in order from
        /// Aquarius to Virgo.
        /// </summary>
        private bool aquariusSelected = true;
        private bool ariesSelected = true;
        private bool cancerSelected = true;
        private bool capricornSelected = true;
        private bool geminiSelected = true;
        private bool leoSelected = true;
        private bool libraSelected = true;
        private bool piscesSelected = true;
        private bool sagittariusSelected = true;
        private bool scorpioSelected = true;
        private bool taurusSelected = true;
        private bool virgoSelected = true;

        /// <summary>
        /// Holds the latest list from the WhenAny pipeline; SelectedHoroscopes only returns its
        /// current value.
        /// </summary>
        private readonly ObservableAsPropertyHelper<List<Horoscope>> selectedHoroscopes;

        public List<Horoscope> SelectedHoroscopes => selectedHoroscopes.Value;

        /// <summary>
        /// Replaces the stored sign object and raises one notification under the name kept in
        /// Utils.PropertyName; unlike the flag setters it does not go through RaiseAndSetIfChanged.
        /// </summary>
        public Horoscope Aquarius
        {
            get { return aquarius; }
            set
            {
                // The static object.Equals returns true when both are null, the same object, or
                // when the stored instance's Equals reports a match, so those cases do nothing;
                // any other value, null included, is stored.
                if (Equals(aquarius, value))
                    return;
                // Changing this field does not rebuild SelectedHoroscopes, because only the
                // Selected flags feed the WhenAny call; a list built earlier keeps the old
                // instance.
                aquarius = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Aquarius);
            }
        }

        public Horoscope Aries
        {
            get { return aries; }
            set
            {
                if (Equals(aries, value))
                    return;
                aries = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Aries);
            }
        }

        public Horoscope Cancer
        {
            get { return cancer; }
            set
            {
                if (Equals(cancer, value))
                    return;
                cancer = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Cancer);

            }
        }

        public Horoscope Capricorn
        {
            get { return capricorn; }
            set
            {
                if (Equals(capricorn, value))
                    return;
                capricorn = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Capricorn);

            }
        }

        public Horoscope Gemini
        {
            get { return gemini; }
            set
            {
                if (Equals(gemini, value))
                    return;
                gemini = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Gemini);

            }
        }

        public Horoscope Leo
        {
            get { return leo; }
            set
            {
                if (Equals(leo, value))
                    return;
                leo = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Leo);
            }
        }

        public Horoscope Libra
        {
            get { return libra; }
            set
            {
                if (Equals(libra, value))
                    return;
                libra = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Libra);
            }
        }

        public Horoscope Pisces
        {
            get { return pisces; }
            set
            {
                if (Equals(pisces, value))
                    return;
                pisces = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Pisces);
            }
        }

        public Horoscope Sagittarius
        {
            get { return sagittarius; }
            set
            {
                if (Equals(sagittarius, value))
                    return;
                sagittarius = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Sagittarius);
            }
        }

        public Horoscope Scorpio
        {
            get { return scorpio; }
            set
            {
                if (Equals(scorpio, value))
                    return;
                scorpio = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Scorpio);

            }
        }

        public Horoscope Taurus
        {
            get { return taurus; }
            set
            {
                if (Equals(taurus, value))
                    return;
                taurus = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Taurus);
            }
        }

        /// <summary>
        /// As with the other sign setters, a null value is stored here and would be added to
        /// SelectedHoroscopes as a null entry the next time the list is rebuilt with VirgoSelected
        /// true.
        /// </summary>
        public Horoscope Virgo
        {
            get { return virgo; }
            set
            {
                if (Equals(virgo, value))
                    return;
                virgo = value;
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.Virgo);

            }
        }

        public bool AquariusSelected
        {
            get
            {
                return aquariusSelected;
            }
            set
            {
                // The early return skips both notifications when the flag already has this value.
                if (aquariusSelected == value)
                    return;

                // RaiseAndSetIfChanged writes the field and notifies for AquariusSelected, which
                // the WhenAny in the constructor observes; the following call adds another
                // notification named by Utils.PropertyName. All twelve Selected setters repeat
                // this sequence.
                this.RaiseAndSetIfChanged(ref aquariusSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.AquariusSelected);
            }
        }

        public bool AriesSelected
        {
            get
            {
                return ariesSelected;
            }
            set
            {
                if (ariesSelected == value)
                    return;
                this.RaiseAndSetIfChanged(ref ariesSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.AriesSelected);
            }
        }

        public bool CancerSelected
        {
            get
            {
                return cancerSelected;
            }
            set
            {
                if (cancerSelected == value)
                    return;
                this.RaiseAndSetIfChanged(ref cancerSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.CancerSelected);
            }
        }

        public bool CapricornSelected
        {
            get
            {
                return capricornSelected;
            }
            set
            {
                if (capricornSelected == value)
                    return;
                this.RaiseAndSetIfChanged(ref capricornSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.CapricornSelected);
            }
        }

        public bool GeminiSelected
        {
            get
            {
                return geminiSelected;
            }
            set
            {
                if (geminiSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref geminiSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.GeminiSelected);
            }
        }

        public bool LeoSelected
        {
            get
            {
                return leoSelected;
            }
            set
            {
                if (leoSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref leoSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.LeoSelected);
            }
        }

        public bool LibraSelected
        {
            get
            {
                return libraSelected;
            }
            set
            {
                if (libraSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref libraSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.LibraSelected);
            }
        }

        public bool PiscesSelected
        {
            get
            {
                return piscesSelected;
            }
            set
            {
                if (piscesSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref piscesSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.PiscesSelected);
            }
        }

        public bool SagittariusSelected
        {
            get
            {
                return sagittariusSelected;
            }
            set
            {
                if (sagittariusSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref sagittariusSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.SagittariusSelected);
            }
        }

        public bool ScorpioSelected
        {
            get
            {
                return scorpioSelected;
            }
            set
            {
                if (scorpioSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref scorpioSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ScorpioSelected);
            }
        }

        public bool TaurusSelected
        {
            get
            {
                return taurusSelected;
            }
            set
            {
                if (taurusSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref taurusSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.TaurusSelected);
            }
        }

        /// <summary>
        /// Last of the twelve flags and last in the build order, so Virgo, when selected, is always
        /// the final entry of the list.
        /// </summary>
        public bool VirgoSelected
        {
            get
            {
                return virgoSelected;
            }
            set
            {
                if (virgoSelected == value)
                    return;

                this.RaiseAndSetIfChanged(ref virgoSelected, value);

                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.VirgoSelected);
            }
        }

        public SelectableHoroscopesViewModel()
        {
            // The twelve expressions must stay in the same order as the parameters of
            // SelectedHoroscopesChanged, since WhenAny passes the observed values by position.
            // ToProperty stores the output in selectedHoroscopes, so each flag change swaps the
            // list reference that SelectedHoroscopes returns.
            selectedHoroscopes = this
                .WhenAny(
                    pm => pm.AquariusSelected,
                    pm => pm.AriesSelected,
                    pm => pm.CancerSelected,                    
                    pm => pm.CapricornSelected,
                    pm => pm.GeminiSelected,
                    pm => pm.LeoSelected,
                    pm => pm.LibraSelected,
                    pm => pm.PiscesSelected,
                    pm => pm.SagittariusSelected,
                    pm => pm.ScorpioSelected,
                    pm => pm.TaurusSelected,
                    pm => pm.VirgoSelected,
                    SelectedHoroscopesChanged)
                .ToProperty(this, x => x.SelectedHoroscopes);
        }

        /// <summary>
        /// Checks each flag in turn and adds the matching sign through its property, reading
        /// whichever object is stored at call time. For example, with LeoSelected and VirgoSelected
        /// false the result has ten entries: Aquarius, Aries, Cancer, Capricorn, Gemini, Libra,
        /// Pisces, Sagittarius, Scorpio, Taurus. With no flag set it returns an empty list.
        /// </summary>
        private List<Horoscope> SelectedHoroscopesChanged(
            IObservedChange<SelectableHoroscopesViewModel, bool> aquariusSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> ariesSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> cancerSelected,            
            IObservedChange<SelectableHoroscopesViewModel, bool> capricornSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> geminiSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> leoSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> libraSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> piscesSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> sagittariusSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> scorpioSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> taurusSelected,
            IObservedChange<SelectableHoroscopesViewModel, bool> virgoSelected)
        {
            // A fresh list on each call means a consumer holding an earlier list never sees that
            // list change.
            List<Horoscope> horoscopesList = new List<Horoscope>();
            if (aquariusSelected.Value)
            {
                // Reads the Aquarius property rather than assuming the initial object, so an
                // instance set through the setter is the one added.
                horoscopesList.Add(Aquarius);
            }
            if (ariesSelected.Value)
            {
                horoscopesList.Add(Aries);
            }

            if (cancerSelected.Value)
            {
                horoscopesList.Add(Cancer);
            }

            if (capricornSelected.Value)
            {
                horoscopesList.Add(Capricorn);
            }

            if (geminiSelected.Value)
            {
                horoscopesList.Add(Gemini);
            }

            if (leoSelected.Value)
            {
                horoscopesList.Add(Leo);
            }

            // Libra follows Leo here, and this fixed sequence of checks alone decides the order of
            // the result.
            if (libraSelected.Value)
            {
                horoscopesList.Add(Libra);
            }
            if (piscesSelected.Value)
            {
                horoscopesList.Add(Pisces);
            }

            if (sagittariusSelected.Value)
            {
                horoscopesList.Add(Sagittarius);
            }

            if (scorpioSelected.Value)
            {
                horoscopesList.Add(Scorpio);
            }

            if (taurusSelected.Value)
            {
                horoscopesList.Add(Taurus);
            }

            if (virgoSelected.Value)
            {
                horoscopesList.Add(Virgo);
            }

            return horoscopesList;
        }
    }
}
