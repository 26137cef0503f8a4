// Stand-in for FreshMvvm's IPageModelCoreMethods: the alerts and page-model navigation that a
// page model asks of its page.
using System.Threading.Tasks;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);

        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        /// <summary>
        /// With ignoreSameTypeOfPage, nothing is pushed when the top page of the navigation
        /// already belongs to a T.
        /// </summary>
        Task PushPageModel<T>(bool animate = true, bool ignoreSameTypeOfPage = false) where T : FreshBasePageModel;

        /// <summary>
        /// Shows T's page in a new navigation container presented modally over the main page;
        /// returns the new navigation's name.
        /// </summary>
        Task<string> PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel;

        Task PopPageModel(bool modal = false, bool animate = true);

        /// <summary>
        /// Closes the top modal navigation, returning to the navigation underneath.
        /// </summary>
        Task PopModalNavigationService(bool animate = true);
    }
}
