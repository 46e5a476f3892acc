/*
 * A Grid that repaints its Background whenever either color property changes. Both bindable
 * properties share one change callback, which builds a vertical two-stop LinearGradientBrush from
 * the current StartColor and EndColor.
 */
using Xamarin.Forms;

namespace Syrovex.CustomViews
{
    /// <summary>
    /// A Grid whose background is a top-to-bottom gradient from StartColor to EndColor.
    /// </summary>
    public class GradientColorGridLayout : Grid
    {
        /// <summary>
        /// With Color.Default as the default, the callback runs only once a different color is set,
        /// so a grid with neither color set keeps its Background as it is.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor),
            typeof(Color), typeof(GradientColorGridLayout), Color.Default, propertyChanged: OnColorChanged);

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor),
            typeof(Color), typeof(GradientColorGridLayout), Color.Default, propertyChanged: OnColorChanged);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        /// <summary>
        /// Reads both colors back from the grid rather than newValue, so the brush is right
        /// whichever property changed. For example, setting only StartColor to red gives red fading
        /// to Color.Default.
        /// </summary>
        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = (GradientColorGridLayout)bindable;
            // The points are relative to the grid's bounds: (0,0) is the top edge at offset 0 and
            // (0,1) the bottom edge at offset 1, so the gradient runs vertically.
            grid.Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(grid.StartColor, 0),
                new GradientStop(grid.EndColor, 1)
            }, new Point(0, 0), new Point(0, 1));
        }
    }
}
