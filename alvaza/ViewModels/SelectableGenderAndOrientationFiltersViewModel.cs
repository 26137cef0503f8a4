/*
 * Turns seven on/off switches for gender and orientation into one list of
 * GenderAndOrientationFilters values that other code can read or bind to. Each Show property
 * stores a flag and raises change notification. The constructor watches all seven with WhenAny, so
 * every change reruns SelectedGenderAndOrientationChanged, and ToProperty publishes its fresh list
 * as SelectedGenderAndOrientation. The code keeps no link between the All entries and the specific
 * ones.
 */
using System.Collections.Generic;
using alvaza.Enums;
using alvaza.Helpers;
using ReactiveUI;

namespace alvaza.ViewModels
{
    public class SelectableGenderAndOrientationFiltersViewModel : ReactiveObject
    {
        /// <summary>
        /// Every flag starts true, so the first list built from them holds all seven filter values.
        /// </summary>
        private bool showMale = true;
        public bool showFemale = true;
        private bool showAllGenders = true;
        private bool showStraight = true;
        private bool showGay = true;
        private bool showBi = true;
        private bool showAllOrientations = true;

        /// <summary>
        /// Backs SelectedGenderAndOrientation with the latest list from the WhenAny pipeline; it is
        /// readonly, so only the constructor can assign it.
        /// </summary>
        private readonly ObservableAsPropertyHelper<List<GenderAndOrientationFilters>> selectedGenderAndOrientation;

        public List<GenderAndOrientationFilters> SelectedGenderAndOrientation => selectedGenderAndOrientation.Value;

        public SelectableGenderAndOrientationFiltersViewModel()
        {
            // WhenAny hands the seven values to the selector by position, so reordering these
            // expressions without reordering the method's parameters would attach values to the
            // wrong filters.
            selectedGenderAndOrientation = this
                .WhenAny(
                    pm => pm.ShowMale,
                    pm => pm.ShowFemale,
                    pm => pm.ShowAllGenders, 
                    pm => pm.ShowStraight,
                    pm => pm.ShowGay,
                    pm => pm.ShowBi,
                    pm => pm.ShowAllOrientations,
                    SelectedGenderAndOrientationChanged)
                .ToProperty(this, x => x.SelectedGenderAndOrientation);
        }

        /// <summary>
        /// Builds a new list on every call rather than editing the previous one, adding entries in
        /// a fixed order: Male, Female, AllGenders, Straight, Gay, Bi, AllOrientations. For
        /// example, with only ShowGay cleared the result has six entries, that order minus Gay;
        /// with every flag false it is an empty list, not null.
        /// </summary>
        private List<GenderAndOrientationFilters> SelectedGenderAndOrientationChanged(
            IObservedChange<SelectableGenderAndOrientationFiltersViewModel, bool> male, 
            IObservedChange<SelectableGenderAndOrientationFiltersViewModel, bool> female, 
            IObservedChange<SelectableGenderAndOrientationFiltersViewModel, bool> allGenders, 
            IObservedChange<SelectableGenderAndOrientationFiltersViewModel, bool> straight, 
            IObservedChange<SelectableGenderAndOrientationFiltersViewModel, bool> gay, 
            IObservedChange<SelectableGenderAndOrientationFiltersViewModel, bool> bi, 
            IObservedChange<SelectableGenderAndOrientationFiltersViewModel, bool> allOrientations)
        {
            List<GenderAndOrientationFilters> filters = new List<GenderAndOrientationFilters>();
            if (male.Value)
            {
                filters.Add(GenderAndOrientationFilters.Male);               
            }
            if (female.Value)
            {
                filters.Add(GenderAndOrientationFilters.Female);               
            }
            // AllGenders depends on its own flag alone, so a list may hold Male, Female and
            // AllGenders together.
            if (allGenders.Value)
            {
                filters.Add(GenderAndOrientationFilters.AllGenders);                
            }

            if (straight.Value)
            {
                filters.Add(GenderAndOrientationFilters.Straight);                
            }
            if (gay.Value)
            {
                filters.Add(GenderAndOrientationFilters.Gay);
            }
            if (bi.Value)
            {
                filters.Add(GenderAndOrientationFilters.Bi);
            }
            if (allOrientations.Value)
            {
                filters.Add(GenderAndOrientationFilters.AllOrientations);
            }

            return filters;
        }

        public bool ShowMale
        {
            get
            {
                return showMale;
            }
            set
            {
                // Returning early on an equal value keeps the second notification below from
                // firing when nothing changed.
                if (showMale == value)
                    return;

                // RaiseAndSetIfChanged stores the value and notifies for ShowMale; the next call
                // raises another notification under the name kept in Utils.PropertyName. The other
                // six setters repeat this sequence.
                this.RaiseAndSetIfChanged(ref showMale, value);
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ShowMale);
            }
        }

        public bool ShowFemale
        {
            get
            {
                return showFemale;
            }
            set
            {
                if (showFemale == value)
                    return;

                this.RaiseAndSetIfChanged(ref showFemale, value);
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ShowFemale);
            }
        }

        public bool ShowAllGenders
        {
            get
            {
                return showAllGenders;
            }
            set
            {
                if (showAllGenders == value)
                    return;

                this.RaiseAndSetIfChanged(ref showAllGenders, value);                
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ShowAllGenders);
            }
        }

        public bool ShowStraight
        {
            get
            {
                return showStraight;
            }
            set
            {
                if (showStraight == value)
                    return;

                this.RaiseAndSetIfChanged(ref showStraight, value);                
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ShowStraight);
            }
        }

        public bool ShowGay
        {
            get
            {
                return showGay;
            }
            set
            {
                if (showGay == value)
                    return;

                this.RaiseAndSetIfChanged(ref showGay, value);
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ShowGay);
            }
        }

        public bool ShowBi
        {
            get
            {
                return showBi;
            }
            set
            {
                if (showBi == value)
                    return;

                this.RaiseAndSetIfChanged(ref showBi, value);
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ShowBi);
            }
        }

        public bool ShowAllOrientations
        {
            get
            {
                return showAllOrientations;
            }
            set
            {
                // As with the other flags, both notifications fire only after a real change, and
                // that change makes the WhenAny subscription rebuild the list.
                if (showAllOrientations == value)
                    return;

                this.RaiseAndSetIfChanged(ref showAllOrientations, value);
                ((IReactiveObject)this).RaisePropertyChanged(Helpers.Utils.PropertyName.ShowAllOrientations);
            }
        }
    }
}
