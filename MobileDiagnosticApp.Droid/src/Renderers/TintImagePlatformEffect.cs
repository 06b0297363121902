/*
 * Xamarin.Forms effect, registered as MobileDiagnosticApp.TintImagePlatformEffect, that tints a
 * native ImageView with the color of the element's TintImage effect. It does nothing without
 * TintImage or an ImageView, and any exception is swallowed.
 */
using Android.Graphics;
using Android.Widget;
using MobileDiagnosticApp.Controls;
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ResolutionGroupName("MobileDiagnosticApp")]
[assembly: Xamarin.Forms.ExportEffect(typeof(MobileDiagnosticApp.Droid.Renderers.TintImagePlatformEffect), "TintImagePlatformEffect")]
namespace MobileDiagnosticApp.Droid.Renderers
{
	public class TintImagePlatformEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			try
			{
				var tintEffect = (TintImage)Element.Effects.FirstOrDefault(e => e is TintImage);

				if (tintEffect == null || !(Control is ImageView))
					return;

				var imageView = (ImageView)Control;

				// SrcIn keeps the image's alpha but paints every visible pixel in the tint color.
				var porterDuffColorFilter = new PorterDuffColorFilter(tintEffect.TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
				imageView.SetColorFilter(porterDuffColorFilter);
			}
			catch (Exception ex)
			{
				// Cross platform effect fail...
			}

		}

		protected override void OnDetached()
		{

		}
	}
}
