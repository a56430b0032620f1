namespace EldeLio.Views
{
    /// <summary>
    /// A modal update notice; its only button opens the app's download page, so it stays until
    /// the app is updated.
    /// </summary>
    public partial class CustomAlertOnlyAppUpdation : ContentPage
    {
        public CustomAlertOnlyAppUpdation(string title, string message)
        {
            InitializeComponent();
            lblTitle.Text = title;
            lblMessage.Text = message;
        }

        private async void OnUpdateClicked(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("https://app-download.example/Home/GetEldeLio");
        }
    }
}
