using Prism.Mvvm;

namespace Syrovex.ViewModels
{
    /// <summary>
    /// View model of the tabbed MainPage; each tab page has its own view model.
    /// </summary>
    public class MainPageViewModel : BindableBase
    {
    }
}
