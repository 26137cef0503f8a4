/*
 * Code-behind for a page that derives from BasePage and has its XAML compiled at build time.
 */
using System.Reactive;
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Pages {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PhotoDetailPage : BasePage {
    public PhotoDetailPage() {
      // Builds the page from its compiled XAML markup before anything uses its elements.
      InitializeComponent();
    }
  }
}
