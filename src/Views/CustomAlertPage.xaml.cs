namespace EldeLio.Views
{
    /// <summary>
    /// A modal message with one button that closes it.
    /// </summary>
    public partial class CustomAlertPage : ContentPage
    {
        public CustomAlertPage(string title, string message, string buttonText)
        {
            InitializeComponent();
            lblTitle.Text = title;
            lblMessage.Text = message;
            btnClose.Text = buttonText;
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
