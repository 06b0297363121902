using Xamarin.Forms;
using MobileDiagnosticApp.Views;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.Globalization;
using System.Runtime.CompilerServices;
using Plugin.Connectivity;
using MobileDiagnosticApp.Core;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileDiagnosticApp.Core.Utils;
using MobileDiagnosticApp.Helpers;
using MobileDiagnosticApp.Views.Common;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Cloud;
using Rg.Plugins.Popup.Services;
using GenericDataAccess;
using MobileDiagnosticApp.ViewModels;
using RealmDAL;
using MobileDiagnosticApp.Bluetooth;
using RealmDAL.Entities;
using Plugin.Media;
using MobileDiagnosticApp.Services;
using MobileDiagnosticApp.Dialogs;
using Icon = MobileDiagnosticApp.Globalization.Icon;

#pragma warning disable CA1416

namespace MobileDiagnosticApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        #region FlyoutItemTemplate

        private DataTemplate CreateFlyoutItemTemplate()
        {
            // The factory runs once per rendered item, so every entry gets its own controls.
            return new DataTemplate(() =>
            {
                var flyoutItemLabel = new MobileDiagnosticApp.Controls.ExtendedLabel
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    Margin = 10
                };
                // Binds to each flyout item's Title, so one template serves every entry.
                flyoutItemLabel.SetBinding(Label.TextProperty, "Title");
                flyoutItemLabel.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");

                // Both children sit in the same Grid cell; End alignment pins this thin rule to
                // the bottom edge beneath the label.
                var separator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 0.3
                };
                // Taking the colour as a dynamic resource lets the rule follow theme changes
                // without rebuilding the template.
                separator.SetDynamicResource(BoxView.ColorProperty, "LightGrayForegroundBrush");

                var flyoutMenuDetail = new Grid()
                {
                    Children =
                    {
                        flyoutItemLabel,
                        separator
                    }
                };
                // A style set after construction can override the Grid's own properties; as a
                // dynamic resource it follows later changes to the resource dictionary.
                flyoutMenuDetail.SetDynamicResource(VisualElement.StyleProperty, "FlyoutItemStyle");

                return flyoutMenuDetail;
            });
        }

        #endregion
    }
}
