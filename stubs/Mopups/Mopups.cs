// Stand-in for the Mopups popup library (not served by any package registry here): a popup page
// and the service that shows it over the current page as a modal page of the app's window.
namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Mopups.Services
{
    using Mopups.Pages;

    public class MopupService
    {
        public static MopupService Instance { get; } = new();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Application.Current!.Windows[0].Page!.Navigation.PushModalAsync(page, animate);
        }
    }
}
