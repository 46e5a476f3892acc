using Xamarin.Forms;

namespace Syrovex.CustomViews
{
    /// <summary>
    /// Asks the platform to keep tab bar items from shifting; where no platform effect is
    /// registered under "Syrovex.NoShiftEffect" it does nothing.
    /// </summary>
    public class NoShiftEffect : RoutingEffect
    {
        public NoShiftEffect() : base("Syrovex.NoShiftEffect")
        {
        }
    }
}
