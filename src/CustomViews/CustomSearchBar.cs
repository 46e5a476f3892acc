using Xamarin.Forms;

namespace Syrovex.CustomViews
{
    /// <summary>
    /// A SearchBar of the app's own type, so platform renderers can target it alone.
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
    }
}
