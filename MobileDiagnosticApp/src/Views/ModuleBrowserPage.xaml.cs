/*
 * Shows the modules of a ModuleBrowserViewModel in a ListView and filters them from a Shell search
 * box. A tap either passes the tapped module's profile to a callback the caller supplied, or opens
 * a popup that renames the module. The constructor builds the view model, fills the list and then
 * attaches the search handler. The handler replaces the list's ItemsSource directly rather than
 * going through bindings.
 */
using System;
using System.Linq;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModuleBrowserPage : BasePage
    {
        internal class ModuleSearchHandler : SearchHandler
        {
            private ModuleBrowserPage _page;
            public ModuleSearchHandler(ModuleBrowserPage owner)
            {
                _page = owner;
                // The handler shows no results drop-down of its own, because matches appear by
                // filtering the page's list.
                ShowsResults = false;
                SearchBoxVisibility = SearchBoxVisibility.Expanded;
                CancelButtonColor = Color.Black;
                TextColor = Color.Black;
                BackgroundColor = Color.Gainsboro;
            }

            protected override void OnQueryChanged(string oldValue, string newValue)
            {
                base.OnQueryChanged(oldValue, newValue);

                // A blank query restores the whole collection. Any other query keeps modules whose
                // name contains it as a case-sensitive substring, so "eng" does not match
                // "Engine", and modules with null names are dropped.
                if (string.IsNullOrWhiteSpace(newValue))
                    _page.ModuleList.ItemsSource = _page._vm.Modules;
                else
                    _page.ModuleList.ItemsSource = _page._vm.Modules
                        .Where(s => s.ModuleName?.Contains(newValue) ?? false);
            }
        }

        private Action<IBoatProfile> _selectionOverride;
        private ModuleBrowserViewModel _vm;

        public ModuleBrowserPage(Action<IBoatProfile> selectionOverride = null)
        {
            InitializeComponent();
            _selectionOverride = selectionOverride;
            // The view model gets true only when no selection callback was passed.
            BindingContext = _vm = new ModuleBrowserViewModel(selectionOverride == null);
            ModuleList.ItemsSource = _vm.Modules;
            Shell.SetSearchHandler(this, new ModuleSearchHandler(this));
        }

        public ModuleBrowserPage() : this(null)
        {

        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            // Reads SelectedItem rather than e.Item, and the cast gives null if the item is not a
            // DisplayModule.
            var moduleCard = ((ListView)sender).SelectedItem as DisplayModule;

            if (_selectionOverride != null)
                _selectionOverride(moduleCard.Source);
            else
            {

                await PopupNavigation.Instance.PushAsync(new ModalEntryPage(
                    AppResources.EditName, null, (s) =>
                    {
                        // Renames both the profile and the card, so the list shows the new name.
                        moduleCard.Source.SetModuleName(s);
                        moduleCard.ModuleName = s;
                    }, moduleCard.ModuleName));
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
