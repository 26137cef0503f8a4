/*
 * Xamarin.Forms page built from compiled XAML, with no logic beyond loading it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages.LoginAndRegistration
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterPhotosPage : BasePage
	{
		public RegisterPhotosPage ()
		{
			// Creates the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
