namespace EldeLio.Views.Controls
{
    /// <summary>
    /// Overlay that covers its page with a running spinner while data loads.
    /// </summary>
    public partial class GlobalSpinner : ContentView
    {
        public GlobalSpinner()
        {
            InitializeComponent();
        }

        public void Show()
        {
            IsVisible = true;
            spinner.IsRunning = true;
        }

        public void Hide()
        {
            spinner.IsRunning = false;
            IsVisible = false;
        }
    }
}
