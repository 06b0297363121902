// Stand-in for Rg.Plugins.Popup's PopupNavigation (package not served): popups are kept in their own
// stack, a layer above the app's pages and never in the app's navigation.
using System;
using System.Collections.Generic;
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

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_popupStack.Contains(page))
                throw new InvalidOperationException("The popup page is already on the popup stack");
            // The app's main page is the popup's parent, for its resources and bindings; the page
            // beneath is not told that the popup covers it.
            page.Parent = Application.Current?.MainPage
                ?? throw new InvalidOperationException("PopupNavigation needs Application.Current.MainPage");
            _popupStack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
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

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_popupStack.Remove(page))
                throw new InvalidOperationException("The popup page is not on the popup stack");
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
