/*
 * Code-behind for a ContentView whose content is declared in XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalleRoLoadingGrid : ContentView
    {
        public CalleRoLoadingGrid()
        {
            // Builds the XAML-declared children; they don't exist before this call.
            InitializeComponent();
        }
    }
}
