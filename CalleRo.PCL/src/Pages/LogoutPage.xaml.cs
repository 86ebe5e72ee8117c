/*
 * Logout page: tapping a label toggles a panel of five sync times from App.ListaTempoSinc, the
 * logout button clears the saved session and local repositories and then opens the login page
 * modally, and the menu image opens the master-detail drawer.
 */
using System;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Dependency;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutPage : ContentPage
    {
        private MasterDetailPage MDPage { get; set; }

		public LogoutPage(MasterDetailPage mdetail)
        {
			InitializeComponent();
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (sender, e) =>
			{
				// The handler ignores its arguments, so passing nulls is enough.
				MostrarTempo_Click(null, null);
			};
			LBLMostrarTempo.GestureRecognizers.Add(tapGestureRecognizer);
			MDPage = mdetail;
        }

		void MostrarTempo_Click(object sender, EventArgs e)
		{

			// Indexes 0 to 4 are read, so with fewer than five entries the tap does nothing.
			if (App.ListaTempoSinc != null && App.ListaTempoSinc.Count >= 5)
			{
				StkTempoSinc.IsVisible = !StkTempoSinc.IsVisible;
				LBLAP.Text = "AP: " + App.ListaTempoSinc[0];
				LBLUN.Text = "UN: " + App.ListaTempoSinc[1];
				LBLTA.Text = "TA: " + App.ListaTempoSinc[2];
				LBLAV.Text = "AV: " + App.ListaTempoSinc[3];
				LBLMC.Text = "MC: " + App.ListaTempoSinc[4];
			}
		}

        private void btnLogin_Clicked(object sender, EventArgs e)
        {
            Dependency.ISalvaUsuario salvaUsuario = DependencyService.Get<ISalvaUsuario>(DependencyFetchTarget.GlobalInstance);
            Unidade.Hierarquia = null;
            salvaUsuario.Logout();
            // Cleanup and navigation run on the UI thread, and the push is not awaited, so
            // App.UsuarioLogado is cleared right after the push starts.
            Device.BeginInvokeOnMainThread(() =>
            {
                VariaveisRepository.DeleteAll();
                ConfiguracaoControleRepository.DeleteAll();
                StkTempoSinc.IsVisible = false;
                Navigation.PushModalAsync(new LoginPage());
                App.UsuarioLogado = null;
            });
        }
        public void imgMenu_Clicked(Object sender, EventArgs e)
        {
            MDPage.IsPresented = true;
        }
        protected override bool OnBackButtonPressed()
        {

            // Returning true consumes the back button, so the user cannot navigate back from this
            // page.
            return true;
        }

    }
}
