/*
 * Builds operative list cells from static parts: Text makes a styled label bound to a property
 * path, Stack groups views vertically, and Row puts the bound photo in an auto-width column, then
 * one equal-width column per view, with a separator line below. Subclasses assign Row's result to
 * View in their constructors.
 */
using Syrovex.Converters;
using Xamarin.Forms;

namespace Syrovex.CustomCells
{
    /// <summary>
    /// Shared parts of the operative list cells, which bind to OperativeDetailModel rows: the
    /// photo, bound labels and the row that holds them.
    /// </summary>
    public abstract class OperativeViewCell : ViewCell
    {
        protected static Image Photo()
        {
            var image = new Image { WidthRequest = 60, HeightRequest = 60 };
            // The bound photo value goes through ByteToImageConverter to become the image source.
            image.SetBinding(Image.SourceProperty, "photo", converter: new ByteToImageConverter());
            return image;
        }

        protected static Label Text(string path, IValueConverter converter = null, string isVisiblePath = null)
        {
            var label = new Label { VerticalTextAlignment = TextAlignment.Center };
            // A dynamic resource, so the style follows later changes to the resource dictionary.
            label.SetDynamicResource(VisualElement.StyleProperty, "RobotoRegularMedium");
            label.SetBinding(Label.TextProperty, path, converter: converter);
            // Without isVisiblePath the label stays visible.
            if (isVisiblePath != null)
                label.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            return label;
        }

        /// <summary>
        /// The photo, then each view in its own equal column, with a line below.
        /// </summary>
        protected static View Row(params View[] views)
        {
            var grid = new Grid { Padding = new Thickness(20, 10), ColumnSpacing = 15 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(Photo(), 0, 0);
            for (int i = 0; i < views.Length; i++)
            {
                // Views go from column 1 because the photo holds column 0; three stacks give four
                // columns.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(views[i], i + 1, 0);
            }
            var line = new BoxView { HeightRequest = 1, Color = Color.LightGray };
            return new StackLayout { Spacing = 0, Children = { grid, line } };
        }

        protected static View Stack(params View[] views)
        {
            var stack = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            foreach (View view in views)
                stack.Children.Add(view);
            return stack;
        }
    }
}
