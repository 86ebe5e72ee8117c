/*
 * Shows a message over a dimmed full-screen overlay and hides it when OK is tapped. Each Mostrar
 * method sets the label text and makes the view visible. The permissions-changed variant also sets
 * a flag, so the OK handler first logs the user out, clears stored variables and settings, and
 * opens the login page.
 */
using CalleRo.PCL.Dependency;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Controls
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class CalleRoInfoPopUp : ContentView
    {
        /// <summary>
        /// Only MostrarMsgPermissoesAlteradas sets this, and nothing here clears it, so every later
        /// OK tap on this instance also logs out.
        /// </summary>
        private bool DeslogarEmSeguida = false;

        public CalleRoInfoPopUp()
        {
            InitializeComponent();

            // An alpha of 0.7 leaves the page underneath visible but darkened.
            this.BackgroundColor = Color.FromRgba(0, 0, 0, 0.7);
        }

        public void MostrarMsg(string Mensagem)
        {
            
            lblInfo.Text = Mensagem;
            this.IsVisible = true;
        }

        public void MostrarMsgServidorManutencao()
        {
            // Joins the maintenance text, the retry-later text and App.StatusMessageManutencao,
            // each on its own line.
            lblInfo.Text = Langs.LangHelperPCL.GetText("lblManutencao") + "\n" + Langs.LangHelperPCL.GetText("lblTente_Mais_Tarde") + "\n" + App.StatusMessageManutencao;
            this.IsVisible = true;

            // Also posts a bug report to the server's "Bug/" route with the current token and user
            // name.
            Dados.BugReportService.Post(App.URLServidor + "Bug/", PCL.App.TokenAutenticacao, PCL.App.UsuarioLogado.UserName,
                    Auxiliar.AuxiliarGeral.RetornarTextoParaEnvio("Foi verificado que o servidor encontra-se em manutenção"));

        }

        public void MostrarMsgServidorManutencao(string ID)
        {
            lblInfo.Text = Langs.LangHelperPCL.GetText(ID);
            this.IsVisible = true;
        }
        public void MostrarMsgPermissoesAlteradas()
        {
            DeslogarEmSeguida = true;
            lblInfo.Text = Langs.LangHelperPCL.GetText("lblPermissoesAlteradas");
            this.IsVisible = true;
        }

        void OkClicked(object sender, EventArgs e)
        {
            if (DeslogarEmSeguida)
            {
                Deslogar();
            }

            this.IsVisible = false;
        }

        /// <summary>
        /// Desloga o usuário e volta para a tela de login
        /// </summary>
        private void Deslogar()
        {
            var SalvaUsuario = DependencyService.Get<ISalvaUsuario>();

            Unidade.Hierarquia = null;

            SalvaUsuario.Logout();

            // The repository clears and the modal login push run on the main thread, queued after
            // the Logout call above.
            Device.BeginInvokeOnMainThread(() =>
            {
                PCL.Banco.Repositorios.VariaveisRepository.DeleteAll();
                PCL.Banco.Repositorios.ConfiguracaoControleRepository.DeleteAll();
                this.Navigation.PushModalAsync(new LoginPage());
            });
        }
    }
}
