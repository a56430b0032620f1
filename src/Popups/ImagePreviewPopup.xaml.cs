/*
 * Popup page that shows the image at the URL given to its constructor.
 */
using Mopups.Pages;

namespace EldeLio.Popups;

public partial class ImagePreviewPopup : PopupPage
{
    public ImagePreviewPopup(string imageUrl)
    {
        InitializeComponent();
        PopupImage.Source = imageUrl;
    }
}
