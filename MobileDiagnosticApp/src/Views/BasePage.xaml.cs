/*
 * Base content page that turns on iOS safe-area insets and can swap the Shell back button for a
 * "<" that goes to the MODULEDATA route. When the page appears, a BasePageViewModel binding
 * context is told via ViewIsAppearing, and any exception it throws is logged instead of
 * propagated.
 */
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasePage : ContentPage
	{
		public BasePage(bool backButton)
		{
			InitializeComponent();

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);

			if (backButton)
			{
				// The leading "//" makes this an absolute Shell route, so pressing back resets the
				// navigation stack to MODULEDATA rather than popping the previous page.
				Shell.SetBackButtonBehavior(this,
				new BackButtonBehavior
				{
					IsEnabled = true,
					TextOverride = "<",
					Command = new Command(async () => await Shell.Current.GoToAsync("//MODULEDATA"))

				});
			}


		}
		/// <summary>
		/// Without the flag, Shell's default back button behavior is left unchanged.
		/// </summary>
		public BasePage()
		{
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// Only BasePageViewModel contexts are told; the catch logs any exception from
				// ViewIsAppearing.
				if (BindingContext != null && BindingContext is BasePageViewModel)
				{
					((BasePageViewModel)BindingContext).ViewIsAppearing();
				}

			}
			catch (Exception ex)
			{
				SystemLog.Instance.Error("BasePage.OnAppearing ERROR msg: " + ex.Message);
			}

		}

	}
}
