using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using alvaza.Helpers;
using ReactiveUI;
using Xamarin.Forms;

namespace alvaza.PageModels.LoginAndRegistration
{
    /// <summary>
    /// Shows the onboarding images once per install; reaching the last one records that they were
    /// seen and switches to the login page.
    /// </summary>
    public class OnboardingPageModel : BasePageModel
    {
        #region fields

        ReactiveCommand<CurrentItemChangedEventArgs, Unit> currentItemChangedCommand;
        List<string> pages = new List<string>
        {
            "onboarding1.png",
            "onboarding2.png",
            "onboarding3.png",
        };

        #endregion

        #region properties

        public ReactiveCommand<CurrentItemChangedEventArgs, Unit> CurrentItemChangedCommand
        {
            get => currentItemChangedCommand;
            private set => this.RaiseAndSetIfChanged(ref currentItemChangedCommand, value);
        }

        public List<string> Pages
        {
            get => pages;
            set => this.RaiseAndSetIfChanged(ref pages, value);
        }

        #endregion

        #region constructor

        public OnboardingPageModel()
        {
            CurrentItemChangedCommand = ReactiveCommand.Create<CurrentItemChangedEventArgs>(CurrentItemChanged);
        }

        #endregion

        #region private methods

        void CurrentItemChanged(CurrentItemChangedEventArgs args)
        {
            if (!Equals(args.CurrentItem, Pages.Last()))
            {
                return;
            }

            // Recorded first, so that the login and registration setup picks the login page.
            Utils.SetHasSeenOnboarding();
            App.SetupLoginAndRegistration();
        }

        #endregion
    }
}
