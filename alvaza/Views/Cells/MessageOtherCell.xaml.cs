/*
 * Code-behind for a reusable content view whose layout lives in its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageOtherCell : ContentView
    {
        public MessageOtherCell()
        {
            InitializeComponent();
        }
    }
}
