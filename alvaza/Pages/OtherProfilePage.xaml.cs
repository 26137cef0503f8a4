/*
 * Code-behind for a compiled XAML page that adds nothing to BasePage.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OtherProfilePage : BasePage
	{
		public OtherProfilePage()
		{
			// Builds the controls declared in XAML; named elements are null before this.
			InitializeComponent();
		}
	}
}
