/*
 * Code-behind for a XAML content page that loads its declared layout.
 */
namespace EldeLio.Views
{
    public partial class ShopSharePage : ContentPage
    {
        public ShopSharePage()
        {
            // Must run first so named XAML elements exist before use.
            InitializeComponent();
        }

    }
}
