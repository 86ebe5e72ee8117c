/*
 * Collects a name, contact phone and problem description, checks that all three are filled, and
 * posts them as an HTML body to the server's Bug/ endpoint with the current auth token. The send
 * runs on a background task, and UI changes are marshalled back to the main thread. A continuation
 * re-enables the button, stops the spinner and reports the outcome. App.EnviandoBug stays true
 * while the post is running. Other handlers open the master menu, reveal a hidden box and push a
 * QR code page.
 */
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuportePage : ContentPage
    {
        /// <summary>
        /// Kept so the menu image can open the master pane of the hosting MasterDetailPage.
        /// </summary>
        MasterDetailPage MDPage { get; set; }
        public SuportePage(MasterDetailPage mdetail)
        {
            InitializeComponent();
            btnEnviar.Text = LangHelperPCL.GetText("BTNEnviar");
            // Prefills the name from the logged-in user, so App.UsuarioLogado must be set before
            // this page is built.
            txtNome.Text = App.UsuarioLogado.UserName;
            MDPage = mdetail;
        }

        void BTNEnviar_Click(Object sender, EventArgs e)
        {
            string caminho = DependencyService.Get<ISQLiteFile>().DiretorioDb;
            bool resultado = false;

            try
            {
                if (!VerificarCamposObrigatoriosPreenchidos())
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MsgErroObjetoIncompleto"), LangHelperPCL.GetText("BotaoAlerta"));
                    AtualizarTextoCamposObrigatorios();
                    return;
                }

                // resultado is written inside this task and read in the continuation. ContinueWith
                // runs after the task ends whether or not Post throws, so an exception there
                // leaves resultado false and shows the failure alert.
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btnEnviar.IsEnabled = false;
                        wait.IsRunning = true;
                    });
                    App.EnviandoBug = true;

                    resultado = BugReportService.Post(App.URLServidor + "Bug/", App.TokenAutenticacao, App.UsuarioLogado.UserName, RetornarTextoParaEnvio());
                    
                }).ContinueWith(s =>
                {
                    // Cleared in the continuation rather than inside the task, so the flag drops
                    // even when Post throws.
                    App.EnviandoBug = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (resultado)
                        {
                            await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Registrado com sucesso! Em breve retornaremos o contato.", LangHelperPCL.GetText("BotaoAlerta"));
                            btnEnviar.IsEnabled = true;
                            wait.IsRunning = false;
                        }
                        else
                        {
                            await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Não foi possível registrar o problema! Tente mais tarde.", LangHelperPCL.GetText("BotaoAlerta"));
                            btnEnviar.IsEnabled = true;
                            wait.IsRunning = false;
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                // Reached only by exceptions thrown before the task is scheduled, such as from the
                // field check or the dependency lookup. Failures inside the task go through the
                // continuation instead.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    btnEnviar.IsEnabled = true;
                    wait.IsRunning = false;
                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Erro: " + ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                });
            }
        }

        public bool VerificarCamposObrigatoriosPreenchidos()
        {
            if (string.IsNullOrEmpty(txtNome.Text) ||
                string.IsNullOrEmpty(txtTelefoneContato.Text) ||
                string.IsNullOrEmpty(txtProblemaOcorrido.Text))
                return false;

            return true;
        }

        public void AtualizarTextoCamposObrigatorios()
        {
            string atual1 = LBLNome.Text;
            string atual2 = LBLProblema.Text;
            string atual3 = LBLTelefone.Text;

            // Each label gets one "*" while its field is empty and loses every "*" once the field
            // is filled. For example, "Nome" becomes "Nome*", stays "Nome*" on a second failed
            // send, and returns to "Nome" after a name is typed.
            if (string.IsNullOrEmpty(txtNome.Text))
                LBLNome.Text += atual1.Contains("*") ? "" : "*";
            else
                LBLNome.Text = atual1.Replace("*", "");

            if (string.IsNullOrEmpty(txtProblemaOcorrido.Text))
                LBLProblema.Text += atual2.Contains("*") ? "" : "*";
            else
                LBLProblema.Text = atual2.Replace("*", "");

            if (string.IsNullOrEmpty(txtTelefoneContato.Text))
                LBLTelefone.Text += atual3.Contains("*") ? "" : "*";
            else
                LBLTelefone.Text = atual3.Replace("*", "");
        }

        public string RetornarTextoParaEnvio()
        {
            // The body is built as HTML, and the user's text is HTML-encoded before insertion. OS
            // details have their CRLF line breaks turned into <br/>.
            return "<b>Nome:</b> " + WebUtility.HtmlEncode(txtNome.Text) + "<br/>" +
                   "<b>Telefone:</b> " + WebUtility.HtmlEncode(txtTelefoneContato.Text) + "<br/>" +
                   "<b><u>Problema ocorrido:</u></b> " + WebUtility.HtmlEncode(txtProblemaOcorrido.Text) + "<br/>" +
                   AuxiliarGeral.RetornarSistemaOperacional().Replace("\r\n", "<br/>");
        }

        void ValidarNumero(object sender, TextChangedEventArgs e)
        {
            // Drops the last character when it is not a digit, so typing "12a" leaves "12". Only
            // the final character is checked, and the result is always written to the phone field
            // whichever entry raised the event.
            if (e.NewTextValue != "" && !Char.IsNumber(e.NewTextValue.ToCharArray()[e.NewTextValue.Length - 1]))
                txtTelefoneContato.Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
        }

        public void imgMenu_Clicked(object sender, EventArgs e)
        {
            MDPage.IsPresented = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so pressing back does not pop this
            // page.
            return true;
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            bx2.IsVisible = true;
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // PushAsync needs this page to sit inside a NavigationPage.
            Navigation.PushAsync(new QrCodePage());
        }
    }
}
