using System;

using MobileDiagnosticApp.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
	public partial class LiveDataSelectionPage : BasePage
    {
		private sealed partial class bc
		{
			internal object LoadDataTemplate()
			{
				var cell = new DragDropViewCell();

				var rowGrid = new Grid
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent
				};
				// Fixed width keeps the check boxes aligned across rows whatever the text length.
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var checkBoxGrid = new Grid();
				Grid.SetColumn(checkBoxGrid, 0);
				// Spans both rows so the check box centres against the name and unit together.
				Grid.SetRowSpan(checkBoxGrid, 2);
				Grid.SetRow(checkBoxGrid, 0);
				checkBoxGrid.VerticalOptions = LayoutOptions.Center;
				checkBoxGrid.HorizontalOptions = LayoutOptions.Center;

				var tapGesture = new TapGestureRecognizer();
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
					new Binding("BindingContext.CheckTapCommand", source: FindReference("EngineDataSelectionContentView")));
				// The row item itself is the parameter, so the command knows which sensor was
				// tapped.
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				checkBoxGrid.GestureRecognizers.Add(tapGesture);

				// Later children draw on top. With the inverse converter each box hides when its
				// path is true. Unchecked rows show a dark outline (large dark box under a small
				// white one). When Enabled is false the gray pair covers it for the disabled look.
				// When Checked is true all four hide and only the green check shows.
				checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeLarge", true, 5, "BlackBrush", "Checked"));
				checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeSmall", false, 3, "WhiteBrush", "Checked"));
				checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeLarge", false, 5, "LighterGrayBrush", "Enabled"));
				checkBoxGrid.Children.Add(CreateCheckBoxPart("CheckBoxSizeSmall", false, 3, "WhiteBrush", "Enabled"));

				var checkImage = new Image
				{
					Source = ImageSource.FromFile("GreenCheck.png"),
					InputTransparent = true
				};
				checkImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("Checked"));
				checkImage.SetDynamicResource(VisualElement.HeightRequestProperty, "ImageSize");
				checkImage.SetDynamicResource(VisualElement.WidthRequestProperty, "ImageSize");
				checkImage.HorizontalOptions = LayoutOptions.Center;
				checkImage.VerticalOptions = LayoutOptions.Center;
				checkBoxGrid.Children.Add(checkImage);

				rowGrid.Children.Add(checkBoxGrid);

				var nameLabel = new ExtendedLabel();
				Grid.SetColumn(nameLabel, 1);
				Grid.SetRow(nameLabel, 0);
				nameLabel.SetBinding(Label.TextProperty, new Binding("Text"));
				nameLabel.SetDynamicResource(Label.TextColorProperty, "BlackBrush");
				nameLabel.SetDynamicResource(Label.FontSizeProperty, "TextFontSizeLarge");
				nameLabel.SetDynamicResource(View.MarginProperty, "TextMargin");
				nameLabel.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");
				nameLabel.VerticalOptions = LayoutOptions.Center;
				nameLabel.HorizontalOptions = LayoutOptions.Start;
				rowGrid.Children.Add(nameLabel);

				var unitLabel = new ExtendedLabel();
				Grid.SetColumn(unitLabel, 1);
				Grid.SetRow(unitLabel, 1);
				unitLabel.SetBinding(Label.TextProperty, new Binding("Uom"));
				unitLabel.SetDynamicResource(Label.TextColorProperty, "LighterGrayBrush");
				unitLabel.SetDynamicResource(Label.FontSizeProperty, "TextFontSizeSmall");
				unitLabel.SetDynamicResource(View.MarginProperty, "TextMargin");
				unitLabel.SetDynamicResource(VisualElement.StyleProperty, "HandsetFontStyle");
				unitLabel.VerticalOptions = LayoutOptions.Center;
				unitLabel.HorizontalOptions = LayoutOptions.Start;
				rowGrid.Children.Add(unitLabel);

				cell.View = rowGrid;
				return cell;
			}

			private BoxView CreateCheckBoxPart(string sizeKey, bool dynamicWidth, double cornerRadius, string colorKey, string hiddenWhenPath)
			{
				var box = new BoxView();
				box.SetDynamicResource(VisualElement.HeightRequestProperty, sizeKey);
				if (dynamicWidth)
				{
					box.SetDynamicResource(VisualElement.WidthRequestProperty, sizeKey);
				}
				else
				{
					// The width is read once when the row is built, so it will not follow later
					// theme changes. The cast throws if the resource is not a double.
					box.WidthRequest = (double)FindStaticResource(sizeKey);
				}
				box.CornerRadius = new CornerRadius(cornerRadius);
				// Taps must pass through to the gesture on checkBoxGrid. A box that takes input
				// would swallow them.
				box.InputTransparent = true;
				box.HorizontalOptions = LayoutOptions.Center;
				box.VerticalOptions = LayoutOptions.Center;
				box.SetDynamicResource(BoxView.ColorProperty, colorKey);
				box.SetBinding(VisualElement.IsVisibleProperty,
					new Binding(hiddenWhenPath, converter: (IValueConverter)FindStaticResource("InverseBooleanConverter")));
				return box;
			}

			/// <summary>
			/// Looks in the parent elements in order first, then the application resources. It
			/// throws if the key is in neither, so a missing resource fails when the row is built.
			/// </summary>
			private object FindStaticResource(string key)
			{
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						return value;
				}

				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
					return applicationValue;

				throw new InvalidOperationException($"StaticResource not found for key {key}");
			}

			/// <summary>
			/// It throws when no parent can resolve the name, so the template needs that named view
			/// in its parent chain.
			/// </summary>
			private object FindReference(string name)
			{
				foreach (var parent in parentValues)
				{
					if (parent is Element element && element.FindByName(name) is object found)
						return found;
				}

				throw new InvalidOperationException($"Can not find the object referenced by {name}");
			}
		}
    }
}
