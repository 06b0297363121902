/*
 * Carousel page view model whose one action is a tap command that opens the live data selection
 * page modally. The constructor builds the command first and then creates the view, which receives
 * this view model.
 */
using System.Windows.Input;
using MobileDiagnosticApp.Controls.Carousel;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class LiveDataAddPageViewModel : BasePageViewModel, ICarouselViewModel
    {
        private ICommand _addNewTapCommand;
        private ContentView _view;
        public ICommand AddNewTapCommand { get { return _addNewTapCommand; } set { _addNewTapCommand = value; OnPropertyChanged("AddNewTapCommand"); } }
        public ContentView View { get { return _view; } set { _view = value; OnPropertyChanged("View"); } }

        public bool IsScrollLocked { get; set; }


        public LiveDataAddPageViewModel() : base(null)
        {
            AddNewTapCommand = new Command(async () => await AddNewExecuted());

            View = new Views.LiveDataAddPageView(this);
        }

        private async System.Threading.Tasks.Task AddNewExecuted()
        {
            // Passes -1 rather than a page id and animates the push, unlike the primary page's
            // sensor command.
            await Shell.Current.Navigation.PushModalAsync(new Views.LiveDataSelectionPage(-1),true);
        }

        public void CleanUp()
        {
           
        }
    }

}
