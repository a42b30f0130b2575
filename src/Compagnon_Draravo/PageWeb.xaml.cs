/*
 * A MAUI page that loads the URL given to its constructor into its web view.
 */
using Microsoft.Maui.Controls;

namespace Compagnon_Draravo;
public partial class PageWeb : Microsoft.Maui.Controls.ContentPage
{
    public PageWeb(string in_url)
	{
		InitializeComponent();
        web.Source = in_url;
	}
}
