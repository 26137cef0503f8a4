// Stand-in for FreshMvvm's FreshBasePageModel: the base of every page model, bound to its page,
// told when the page appears and disappears, and given the CoreMethods that navigate from it.
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Navigation and alerts, acting from the page this model is bound to.
        /// </summary>
        public IPageModelCoreMethods CoreMethods { get; set; }

        /// <summary>
        /// The page whose BindingContext this model is.
        /// </summary>
        public Page CurrentPage { get; set; }

        /// <summary>
        /// Called once the page is bound, with the data the navigating model passed.
        /// </summary>
        public virtual void Init(object initData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True when the page was presented modally over the application's main page, so that
        /// closing the modal leads back to the navigation underneath.
        /// </summary>
        public bool IsModalAndHasPreviousNavigationStack()
        {
            var application = Application.Current;
            if (CurrentPage == null || application?.MainPage == null)
                return false;

            var modalStack = application.MainPage.Navigation.ModalStack;
            for (Element element = CurrentPage; element != null && !(element is Application); element = element.Parent)
            {
                if (element is Page page && modalStack.Contains(page))
                    return true;
            }
            return false;
        }

        internal void AttachToPage(Page page)
        {
            CurrentPage = page;
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}
