using System;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// Scales its Content down to fit the space it is given, keeping its proportions; content that
    /// fits keeps its own size.
    /// </summary>
    public enum ScaleMode { Uniform }

    public class ViewBox : ContentView
    {
        /// <summary>How the content is scaled: Uniform keeps its proportions.</summary>
        public ScaleMode ScaleMode { get; set; }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Content == null)
                return;

            // The content is laid out at its own size, centred, and scaled about its centre.
            var size = Content.Measure(double.PositiveInfinity, double.PositiveInfinity).Request;
            LayoutChildIntoBoundingRegion(Content, new Rectangle(x + (width - size.Width) / 2, y + (height - size.Height) / 2, size.Width, size.Height));
            if (size.Width > 0 && size.Height > 0)
                Content.Scale = Math.Min(1d, Math.Min(width / size.Width, height / size.Height));
        }
    }
}
