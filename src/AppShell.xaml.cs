/*
 * Registers the profile and wallet pages as Shell routes, opens them from flyout click handlers
 * after closing the flyout, and turns the back button into an exit prompt.
 */
namespace EldeLio
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // GoToAsync in the click handlers resolves these name strings, so both pages must be
            // registered here.
            Routing.RegisterRoute(nameof(Views.ProfilePage), typeof(Views.ProfilePage));
            Routing.RegisterRoute(nameof(Views.WalletPage), typeof(Views.WalletPage));
        }

        private async void OnWalletClicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync(nameof(Views.WalletPage));
        }
        private async void OnProfileClicked(object sender, EventArgs e)
        {
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync(nameof(Views.ProfilePage));
        }

        /// back button pressed
        protected override bool OnBackButtonPressed()
        {
            // The prompt runs later while true is returned at once, so back never navigates; the
            // app quits only on Yes.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (await Shell.Current.DisplayAlert("Exit App", "Do you want to exit?", "Yes", "No"))
                {
                    Application.Current?.Quit();
                }
            });
            return true;
        }
    }
}
