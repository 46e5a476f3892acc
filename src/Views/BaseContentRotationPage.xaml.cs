using Syrovex.Utils;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.Views
{
    /// <summary>
    /// Reports orientation changes to subclasses, but only on Android tablets.
    /// </summary>
    public class BaseContentRotationPage : ContentPage
    {
        private double _oldWidth = 0;
        private double _oldHeight = 0;

        protected virtual void OnOrientationChanged(DisplayOrientation orientation) { }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout can call this repeatedly with an unchanged size. Comparing with the last size
            // fires once per real change, and the initial 0 by 0 makes the first real size count.
            if (width.CompareTo(_oldWidth) != 0 || height.CompareTo(_oldHeight) != 0)
            {
                _oldWidth = width;
                _oldHeight = height;

                if (Device.RuntimePlatform == Device.Android && Device.Idiom == TargetIdiom.Tablet)
                {
                    // We reset the keyboard bottom margin when we detect a change in size so that
                    // the util will recalculate the correct bottom margin for the new orientation
                    LocalPropertiesStorage.SaveKeyboardHeight(0, true);

                    // If width < height, we're in a portrait orientation, other wise it's a landscape orientation.
                    var orientation = width < height ? DisplayOrientation.Portrait : DisplayOrientation.Landscape;
                    // A square size is reported as Landscape.
                    OnOrientationChanged(orientation);
                }
            }
        }
    }

}
