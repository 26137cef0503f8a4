/*
 * Code-behind for a second content view, likewise built entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace alvaza.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageSelfCell : ContentView
    {
        public MessageSelfCell()
        {
            InitializeComponent();
        }
    }
}
