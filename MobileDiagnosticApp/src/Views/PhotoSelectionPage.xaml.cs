/*
 * Shows the photos chosen in a PhotoSelectionViewModel as a two-column preview. The page creates
 * the view model from the session and callback, then rebuilds the preview grid from SelectedImages
 * each time the view model reports that property changed. Each preview is a tappable grid that
 * sends its image to RemoveCommand.
 */
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Core.Extensions;
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.ViewModels;
using System;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoSelectionPage : BasePage
    {
        public PhotoSelectionPage(IProfileSession session, Action<IProfileSession, List<MediaFile>> callback)
        {
            InitializeComponent();

            BindingContext = new PhotoSelectionViewModel(session, callback);
            (BindingContext as PhotoSelectionViewModel).PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property leave the preview as it is.
            if (e.PropertyName != nameof(PhotoSelectionViewModel.SelectedImages))
                return;

            // Clearing children and rows first keeps images from the last rebuild from piling up.
            ImagePreviewContainer.Children.Clear();
            ImagePreviewContainer.RowDefinitions.Clear();

            var index = 0;
            foreach (var img in (BindingContext as PhotoSelectionViewModel).SelectedImages.Values)
            {
                // A new row is added only for even indexes, so three images give two rows.
                if (index % 2 == 0)
                    ImagePreviewContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var grid = new TapGestureGrid();
                grid.Children.Add(new Xamarin.Forms.Image { Source = img });
                grid.SetBinding(TapGestureGrid.CommandProperty, "RemoveCommand");
                // The image source is the command's parameter, so a tap says which image to
                // remove.
                grid.CommandParameter = img;
                // For index 3, index / 2 and index % 2 both give 1.
                ImagePreviewContainer.AddChild(grid, index / 2, index % 2);

                index++;
            }
        }
    }
}
