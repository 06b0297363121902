using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Content;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(DragDropListView), typeof(DragDropListViewRenderer))]
namespace MobileDiagnosticApp.Droid.Renderers
{
    /// <summary>
    /// Renders a DragDropListView and keeps its ItemsSource in ListMap under the native list's Id,
    /// where a row's DragListener finds the lists that a drop moves an item between.
    /// </summary>
    public class DragDropListViewRenderer : ListViewRenderer
    {
        public static readonly Dictionary<string, IList> ListMap = new Dictionary<string, IList>();

        public DragDropListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
                return;

            // The key is the list's Id, so every rendered list needs its own.
            if (Control.Id == AView.NoId)
                Control.Id = AView.GenerateViewId();
            UpdateListMap();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                UpdateListMap();
        }

        private void UpdateListMap()
        {
            // Only a list can be reordered; any other ItemsSource leaves the list out of ListMap.
            if (Element?.ItemsSource is IList items)
                ListMap[Control.Id.ToString()] = items;
            else
                ListMap.Remove(Control.Id.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
                ListMap.Remove(Control.Id.ToString());

            base.Dispose(disposing);
        }
    }
}
