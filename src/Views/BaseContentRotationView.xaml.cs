/*
 * Tells subclasses of a content view about orientation: whenever a new size is allocated, it
 * records that size and calls the overridable OnOrientationChanged hook with portrait or
 * landscape.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.Views
{
    public class BaseContentRotationView : ContentView
    {
        private double _oldWidth = 0;
        private double _oldHeight = 0;

        protected virtual void OnOrientationChanged(DisplayOrientation orientation) { }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Sizes start at zero, so the first real allocation fires the hook and a repeat of the
            // same size does not; for example 400 by 800 gives portrait, while a square size
            // counts as landscape.
            if (width.CompareTo(_oldWidth) != 0 || height.CompareTo(_oldHeight) != 0)
            {
                _oldWidth = width;
                _oldHeight = height;
                // If width < height, we're in a portrait orientation, other wise it's a landscape orientation.
                var orientation = width < height ? DisplayOrientation.Portrait : DisplayOrientation.Landscape;
                OnOrientationChanged(orientation);
            }
        }
    }
}
