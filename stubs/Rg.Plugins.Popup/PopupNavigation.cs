// Stand-in for Rg.Plugins.Popup's PopupNavigation: the popup stack. The device shows its top page
// over the application's pages.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        private readonly object _gate = new object();
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        private PopupNavigation()
        {
        }

        /// <summary>
        /// A copy of the stack, oldest first: the last one is the popup shown.
        /// </summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_gate)
                {
                    return _stack.ToArray();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            lock (_gate)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The popup is already shown.");
                // Parented to the application, as a shown page is, so that application resources
                // and styles reach it.
                if (page.Parent == null && Application.Current != null)
                    page.Parent = Application.Current;
                _stack.Add(page);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the popup on top of the stack.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_gate)
            {
                if (_stack.Count == 0)
                    throw new InvalidOperationException("There is no popup to close.");
                page = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
            }
            if (page.Parent is Application)
                page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
