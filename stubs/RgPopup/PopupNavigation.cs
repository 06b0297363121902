// Stand-in for Rg.Plugins.Popup's PopupNavigation (package not served): popups are pushed as modal
// pages on the app's navigation (Application.Current.MainPage), and kept in their own stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly Lazy<IPopupNavigation> _instance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => _instance.Value;
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        static INavigation Navigation => Application.Current?.MainPage?.Navigation
            ?? throw new InvalidOperationException("PopupNavigation needs Application.Current.MainPage");

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_popupStack.Contains(page))
                throw new InvalidOperationException("The popup page is already on the popup stack");
            _popupStack.Add(page);
            await Navigation.PushModalAsync(page, animate);
        }

        public Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
                throw new IndexOutOfRangeException("There is no popup page on the popup stack");
            return RemovePageAsync(_popupStack[_popupStack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (_popupStack.Count > 0)
                await PopAsync(animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_popupStack.Remove(page))
                throw new InvalidOperationException("The popup page is not on the popup stack");
            // A modal page can only leave from the top of the modal stack; one that a later modal
            // covers is taken out together with the pages above it, which are then put back.
            var modals = Navigation.ModalStack;
            var index = modals.ToList().IndexOf(page);
            if (index < 0)
                return;
            var above = modals.Skip(index + 1).ToList();
            for (var i = 0; i < above.Count; i++)
                await Navigation.PopModalAsync(false);
            await Navigation.PopModalAsync(animate && above.Count == 0);
            foreach (var p in above)
                await Navigation.PushModalAsync(p, false);
        }
    }
}
