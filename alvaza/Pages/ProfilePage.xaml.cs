/*
 * Profile page whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : BasePage
	{
		public ProfilePage()
		{
			// Builds the XAML-defined controls; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
