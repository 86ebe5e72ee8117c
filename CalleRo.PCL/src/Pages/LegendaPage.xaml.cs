using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    /// <summary>
    /// Explains the icons shown by ListaMapeamentos; it has no logic of its own.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegendaPage : ContentPage
    {
        public LegendaPage()
        {
            InitializeComponent();
        }
    }
}
