/*
 * Drives the login screen: it picks the UI language from the device culture, prefills the last
 * user name, and on button tap runs RealizarLogin on a worker thread. RealizarLogin limits
 * repeated failures through a "date;count" value kept on disk under "ValidarClick". A successful
 * server login replaces the stored variables and control configuration, builds the Usuario kept in
 * App.UsuarioLogado, and then, on the main thread, either opens MainPage or, when a different user
 * signs in, blocks on pending unsent data or asks before wiping the local tables. The Azure path
 * authenticates through a platform authenticator, gets encoded credentials from the server and
 * feeds them back into RealizarLogin.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalleRo.Domain;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.Auth;
using CalleRo.Domain.Entidades.Sincronismo.Auth;
using CalleRo.PCL;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.Generico;
using CalleRo.PCL.ViewModel;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.ViewModels;
using CalleRo.NavigationMasterDetail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using System.Globalization;
using CalleRo.PCL.Langs;
using System.Collections.Generic;

namespace CalleRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IMessage
    {
        /// <summary>
        /// Created in the constructor and used as BindingContext; RealizarLogin switches its isBusy
        /// flag on and off around each attempt.
        /// </summary>
        private LoginViewModel viewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs every time the page shows; the call is not awaited.
            CheckarLoginExpirado();
        }

        /// <summary>
        /// Replaced in the constructor when no user is logged in; holds the normalized culture code
        /// that is passed to LanguageHelper.
        /// </summary>
        private string IdiomaDevice = "enUS";
        /// <summary>
        /// Read once per page instance during field initialization, before the constructor body
        /// runs; it drives the user name prefill and the same-user check after a successful login.
        /// </summary>
        private string UltimoUsuario = DependencyService.Get<ISalvaUsuario>().BuscarUltimoUsuario();

        public LoginPage()
        {
            // The language comes from the device only when no session is active; otherwise it is
            // left as it is.
            if (App.UsuarioLogado == null)
            {
                try
                {
                    this.IdiomaDevice = CultureInfo.CurrentUICulture?.Name;
                    if (!string.IsNullOrEmpty(this.IdiomaDevice))
                    {
                        // Normalizes the culture name to match the list below, e.g. "pt-BR"
                        // becomes "PTBR" and "zh-Hans" becomes "ZHHANS".
                        this.IdiomaDevice = this.IdiomaDevice.Replace("-", "").Trim().ToUpper();
                    }

                    List<string> ListaIdiomasSuportados = new List<string>() { "ENUS", "PTBR", "ESES", "ITIT", "SKSK", "RURU", "ZHHANS" };
                    // Any code outside the list falls back to English, e.g. "fr-FR" becomes
                    // "FRFR", is not found and is replaced by "ENUS"; an empty or null name is not
                    // found either.
                    if (Array.IndexOf(ListaIdiomasSuportados.ToArray(), this.IdiomaDevice) < 0)
                    {
                        this.IdiomaDevice = "ENUS";
                    }

                    LanguageHelper.SetLanguage(this.IdiomaDevice);
                }
                catch (Exception ex) 
                { 
                    // Any failure while reading or applying the device culture still sets the
                    // English code.
                    LanguageHelper.SetLanguage("ENUS");
                }
            }

            InitializeComponent();

            // The page passes itself to the view model and also serves as its IMessage, and it
            // shares its Navigation.
            viewModel = new LoginViewModel(this) { Navigation = this.Navigation, Message = this };          
            this.BindingContext = viewModel;

            if (!string.IsNullOrEmpty(UltimoUsuario))
            {
                // Prefills the field in lower case; the password is never prefilled.
                this.txtLoginUsername.Text = UltimoUsuario.ToLower();
            }

            this.btnBasicLogin.Text = LangHelperPCL.GetText("LOGIN_TITULO_ERRO");
        }

        /// <summary>
        /// Clears the session only when a user exists and App.LoginExpirado is set, and clears
        /// App.UsuarioLogado before the alert is shown.
        /// </summary>
        private async void CheckarLoginExpirado()
        {
            if (App.UsuarioLogado != null)
            {
                if (App.LoginExpirado)
                {
                    App.UsuarioLogado = null;

                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("txtSessaoExpirada"), LangHelperPCL.GetText("BotaoAlerta"));
                }
            }
        }

        /// <summary>
        /// Normally runs on a worker thread started by btnBasicLoginClicked, so UI changes go
        /// through Device.BeginInvokeOnMainThread. Every failure, including an empty user name, a
        /// rejected login and too many attempts, is thrown as an exception whose message becomes
        /// the alert text in the catch block.
        /// </summary>
        public void RealizarLogin(string Username, string Password)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => { viewModel.isBusy = true; });

                var Disco = DependencyService.Get<IDisco>();
                // Holds "date;count": the time of the last recorded attempt and the failures
                // counted so far, or null when nothing is stored.
                var TimeOut = Disco.RetornaDisco("ValidarClick");
                if (ValidarClick(TimeOut))
                {
                    // Names made only of whitespace are rejected before any server call.
                    if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Username.Trim()))
                    {
                        throw new Exception(LangHelperPCL.GetText("LOGIN_USERNAMEVAZIO"));
                    }

                    // These fixed coordinate strings are sent with the login and stored on the
                    // Usuario.
                    string latt = "-10.000000";
                    string longt = "-50.000000";

                    var login = LoginService.RealizarBasicLogin(Username, Password, latt, longt, App.URLLogin);

                    if(login.Status == "OK")
                    {
                        // Server configuration replaces the local copies outright; deleting first
                        // leaves only the rows from this response.
                        VariaveisRepository.DeleteAll();
                        VariaveisRepository.Insert(login.Configuracao.Variaveis);

                        ConfiguracaoControleRepository.DeleteAll();
                        ConfiguracaoControleRepository.InsertAll(login.Configuracao.Controles);

                        // A success resets the failure counter to 0, stamped with the current
                        // time.
                        Disco.SalvarDisco(DateTime.Now.ToString() + ";0", "ValidarClick");

                        string BaseURL = login.UrlServidor;
                        string TokenAutenticacao = $"{login.UserName};{login.Password}";

                        App.URLServidor = BaseURL;

						// Salvar ultima syn em variável estática para ser lido em alguns métodos / evitar ReadWrite de design em app
						var UltimaSync = Disco.RetornaDisco("UltimaSync");

						// Uses a fixed 1900 default when nothing is stored under "UltimaSync".
						App.UltimaSync = (UltimaSync != null) ? Convert.ToDateTime(UltimaSync) : new DateTime(1900, 01, 01, 0, 0, 0);

						//cria o objeto usuarioLogado
						var usuario = new Usuario
                        {
                            Expiracao = DateTime.Parse(login.Expiracao),
                            Idioma = login.Idioma,
                            Password = login.Password,
                            UrlServidor = login.UrlServidor,
                            UserName = login.UserName,
                            TokenQRCode = "",
                            UrlLogin = App.URLLogin,
                            Latitude = latt,
                            Longitude = longt,
                            AssessmentORLAPAWCM = login.Configuracao.SELSAVIO,
                            AssessmentWCM = login.Configuracao.AssessmentWCM,
                            PredictionWCM = login.Configuracao.PredictionWCM,
                            AssessmentWCMOpcoes = login.Configuracao.AssessmentWCMOpcoes,
                            Permissoes = login.Permissoes,
                            Config = login.Configuracao,
                            PasswordBowtie = Password
                        };

                        usuario.URLBase = BaseURL;
                        usuario.TokenAutenticacao = TokenAutenticacao;
                        // App state is set before the main-thread block below, which reads
                        // App.UsuarioLogado.
                        App.UsuarioLogado = usuario;
                        App.TokenAutenticacao = TokenAutenticacao;
                        LanguageHelper.SetLanguage(usuario.Idioma);
                        viewModel.isBusy = false;

                        // Used only by the confirmed user-switch path. It saves the system choice,
                        // resets the last-sync date to the 1900 default after the tables were
                        // recreated, persists the user, and opens MainPage.
                        void ConcluirLogin()
                        {
                            Disco.SalvarDisco(usuario.AssessmentWCM ? "WCM" : "SELSAVIO", "Sistema");

                            AuxiliarGeral.SalvarDataUltimaSync(new DateTime(1900, 01, 01, 0, 0, 0));

                            Disco.SalvarDisco(usuario, "usuarioLogado");
                            DependencyService.Get<ISalvaUsuario>().SalvarUltimoUsuario(usuario.UserName);
                            App.AtualizaDados = true; 

                            Disco.SalvarDisco(false, "Login");
                            // Navigation is not awaited, so the button is re-enabled as soon as
                            // the push starts.
                            Navigation.PushModalAsync(new MainPage());

                            this.btnBasicLogin.IsEnabled = true;
                        }

                        // Runs on the main thread because it shows dialogs and navigates.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Reads the system saved by an earlier login, before this block
                            // overwrites it.
                            var Sistema = Disco.RetornaDisco("Sistema");

                            // Goes straight in when there is no previous user or the same user
                            // signs in again (case-insensitive), and the stored system, if any, is
                            // still enabled for this user: a stored "WCM" needs AssessmentWCM and
                            // a stored "SELSAVIO" needs AssessmentORLAPAWCM. Example: "ABC" saved
                            // "WCM", then "abc" logs in with AssessmentWCM false, so this check
                            // fails.
                            if ((UltimoUsuario == null || Username.ToUpper() == UltimoUsuario.ToUpper())
                                && (Sistema == null || Sistema.ToString() != "WCM" || App.UsuarioLogado.AssessmentWCM)
                                && (Sistema == null || Sistema.ToString() != "SELSAVIO" || App.UsuarioLogado.AssessmentORLAPAWCM))
                            {
                                App.AtualizaDados = true;
                                Disco.SalvarDisco(false, "Login");
                                Disco.SalvarDisco(App.UsuarioLogado.AssessmentWCM ? "WCM" : "SELSAVIO", "Sistema");
                                Disco.SalvarDisco(usuario, "usuarioLogado");
                                DependencyService.Get<ISalvaUsuario>().SalvarUltimoUsuario(usuario.UserName);
                                App.AtualizaDados = true;

                                await Navigation.PushModalAsync(new MainPage());

                                this.btnBasicLogin.IsEnabled = true;
                            }
                            else if (AuxiliarGeral.VerificarDadosPendentesParaEnvio())
                            {
                                // Unsent data from another user blocks the switch. The alert puts
                                // the previous user's name in place of "@", and the form is
                                // cleared without navigating or saving this user to disk.
                                string MsgDadosPendentes = LangHelperPCL.GetText("LOGIN_DADOS_PENDENTES").Replace("@", "\"" + UltimoUsuario.ToLower() + "\"");

                                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), MsgDadosPendentes, LangHelperPCL.GetText("BotaoAlerta"));

                                this.txtLoginPassword.Text = string.Empty;
                                this.txtLoginUsername.Text = string.Empty;
                                this.btnBasicLogin.IsEnabled = true;
                            }
                            else
                            {
                                string MsgTrocaUsuario = LangHelperPCL.GetText("LOGIN_TROCA_USUARIO").Replace("@", "\"" + UltimoUsuario.ToLower() + "\"");

                                if (await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), MsgTrocaUsuario, LangHelperPCL.GetText("simalerta"), LangHelperPCL.GetText("naoalerta")))
                                {
                                    // Accepting the switch wipes all local tables, so the
                                    // variables and controls saved above are inserted again before
                                    // finishing.
                                    AuxiliarRepository.DropTables();
                                    AuxiliarRepository.CreateTables();

                                    VariaveisRepository.Insert(login.Configuracao.Variaveis);
                                    ConfiguracaoControleRepository.InsertAll(login.Configuracao.Controles);

                                    ConcluirLogin();
                                }
                                else
                                {
                                    // Declining only re-enables the button and stays on this page.
                                    this.btnBasicLogin.IsEnabled = true;
                                }
                            }
                        });
                    }
                    else //Falhou no login
                    {
                        string retornoMsg = login.Mensagem;
                        // A message starting with '#' is a text key: "#KEY" is looked up as "KEY",
                        // and the raw message is kept when the lookup returns empty.
                        if (!string.IsNullOrEmpty(login.Mensagem) && login.Mensagem[0] == '#')
                        {                            
                            retornoMsg = LangHelperPCL.GetText(login.Mensagem.Substring(1, login.Mensagem.Length-1));
                            if (string.IsNullOrEmpty(retornoMsg))
                            {
                                retornoMsg = login.Mensagem;
                            }
                        }

                        throw new Exception(retornoMsg);
                    }
                }
                else
                {
                    throw new Exception(LangHelperPCL.GetText("LOGIN_TENTATIVASEXCEDIDAS"));
                }
            }
            catch (Exception ex)
            {
                // This catch also receives the too-many-attempts exception, so the counter
                // advances only when the click was still allowed.
                var Disco = DependencyService.Get<IDisco>();
                var TimeoutValidarClis = Disco.RetornaDisco("ValidarClick");
                int TentativasClick = 0;
                bool ClickValido = ValidarClick(TimeoutValidarClis);

                if (TimeoutValidarClis != null)
                {
                    TentativasClick = Convert.ToInt32(TimeoutValidarClis.ToString().Split(';')[1]);
                }

                if (ClickValido)
                {
                    // Counts failures 1, 2, 3. An allowed attempt with the counter already at 3,
                    // which happens only after the time window has passed, starts again at 1.
                    // Example: stored "t;2", a failure saves "now;3", and the next try within the
                    // window is refused.
                    Disco.SalvarDisco(DateTime.Now.ToString() + ";" + (TentativasClick < 3 ? (TentativasClick + 1).ToString() : "1"), "ValidarClick");
                }

                // Resets the form on the main thread; the alert is not awaited.
                Device.BeginInvokeOnMainThread(() =>
                {
                    viewModel.isBusy = false;
                    this.txtLoginUsername.Text = "";
                    this.txtLoginPassword.Text = "";
                    DisplayAlert(LangHelperPCL.GetText("LOGIN_TITULO_ERRO"), ex.Message, LangHelperPCL.GetText("LOGIN_BOTAOOK"));
                    viewModel.isBusy = false;
                    this.btnBasicLogin.IsEnabled = true;
                });
            }
        }

        private void btnBasicLoginClicked(object sender, EventArgs e)
        {
            // Disabled here; the outcome branches of RealizarLogin and the offline branch below
            // turn it back on.
            this.btnBasicLogin.IsEnabled = false;

            if (CrossConnectivity.Current.IsConnected)
            {
                // Entry values are read here on the UI thread and handed to the worker.
                var Username = txtLoginUsername.Text;
                var Senha = txtLoginPassword.Text;

                // passo: preparar para thread executar comandos do login.
                // este passo tem como objetivo evitar que o comando do login execute bem como entrelaçando a thread dele fará com que seu oncomplit seja executado metodo que realiiza o esconder a barra.
                // assim evitando que as duas thread compita pelo desligar a barra. caso isto aconteça ter problemas de posição Z podendo sair da barra.

                Task.Run(() => { RealizarLogin(Username, Senha); });
            }
            else
            {
                // No network means no attempt, so the failure counter stays untouched.
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MsgAcessoInternetLogin"), LangHelperPCL.GetText("BotaoAlerta"));
                this.btnBasicLogin.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true once more than five minutes have passed since DataUltimoClick. The elapsed
        /// ticks become a DateTime counted from year 1 and are compared with 0:05:00 of day one,
        /// because segundos is passed as the minute argument. A zero or negative elapsed time, from
        /// a timestamp in the future, returns false.
        /// </summary>
        public bool VerificarHorarioClicks(DateTime DataUltimoClick)
        {
            int segundos = 5;

            var diferenca = DateTime.Now.Subtract(DataUltimoClick);

            DateTime horariocalculado = DateTime.Now;

            if (diferenca.Ticks > 0)
                horariocalculado = new DateTime(diferenca.Ticks);
            else
                return false;

            var TempoTimeout = new DateTime(1, 1, 1, 0, segundos, 0);

            if (horariocalculado > TempoTimeout)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decides from the "date;count" disk value whether an attempt may run: nothing stored
        /// allows it, an expired window allows it, and otherwise fewer than 3 counted failures
        /// allow it. Example: "t;3" with t two minutes ago returns false, and the same value six
        /// minutes later returns true.
        /// </summary>
        public bool ValidarClick(object RetornoDisco)
        {
            int TentativasClick = 0;
            string DataUltimoClick = "";
            DateTime DataUltimoClickdata;

            if (RetornoDisco != null)
            {
                TentativasClick = Convert.ToInt32(RetornoDisco.ToString().Split(';')[1]);
                DataUltimoClick = RetornoDisco.ToString().Split(';')[0];
                DataUltimoClickdata = Convert.ToDateTime(DataUltimoClick);
            }
            else
            {
                return true;
            }

            if (VerificarHorarioClicks(DataUltimoClickdata))
            {
                return true;
            }
            else
            {
                if (TentativasClick < 3)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #region " AzureLogin "

        /// <summary>
        /// Only opens the client popup; choosing a client raises the handler below.
        /// </summary>
        private async void BTNLoginAzure_Tapped(object sender, EventArgs e)
        {
            try
            {
                WVLoginAzureClientes.AbrirPopup();
            }
            catch (Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Erro ao tentar logar com Azure", LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Authenticates against the chosen client, fetches the user and groups with the access
        /// token, and sends the profile to the server, which returns the credentials used to log
        /// in. Any failure shows one generic alert.
        /// </summary>
        private async void WVLoginAzureClientes_EventClientSelecionado(OAuthSettingsClient OAuthSettings)
        {
            try
            {
                //Chama a tela de autenticação da microsoft, customizada para o tipo de plataforma xamarin (iOS,Android,UWP)
                var Authenticator = DependencyService.Get<IAuthenticator>();

                var Autenticacao = await Authenticator.Authenticate(OAuthSettings);
                var Usuarios = await AuthService.GetUsuario(Autenticacao.AccessToken);
                var Grupos = await AuthService.GetGrupos(Autenticacao.AccessToken);

                var Nome = Autenticacao.UserInfo.GivenName + " " + Autenticacao.UserInfo.FamilyName;
                var Email = Autenticacao.UserInfo.DisplayableId;
                // Keeps only the groups whose upper-cased display name contains a fixed marker and
                // joins their names with commas into PerfilAcesso; a null group list gives an
                // empty string.
                var Azureusers = Grupos?.value?.Where(x => x.displayName.ToUpper().Contains("CALLERO")).ToList();
                var AzureGroups = Azureusers?.Select(x => x.displayName).ToList();
                var Grupo = AzureGroups != null ? String.Join(",", AzureGroups) : "";
                var jobTitle = Usuarios.jobTitle;

                WVLoginAzureClientes.FecharPopup();

                // Detalhes always has two comma-separated parts: the job title, or the text "null"
                // when it is missing, followed by "null".
                var AzureData = new LoginAzureParameter
                {
                    Username = Email,
                    Nome = Nome,
                    Email = Email,
                    PerfilAcesso = Grupo,
                    Chave = OAuthSettings.Chave,
                    Cliente = OAuthSettings.Cliente,
                    Detalhes = (string.IsNullOrEmpty(jobTitle) ? "null" : jobTitle) + ",null",
                };

                RetornoUsuarioAD xdata = await AuthService.ProcessarUsuarioAzure(App.URLLogin, AzureData);
                // The login continues through RealizarLogin called directly, not through Task.Run.
                FinalizarLoginAzure(xdata);
            }
            catch(Exception ex)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Erro ao tentar logar com Azure", LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        public void FinalizarLoginAzure(RetornoUsuarioAD Retorno)
        {
            // Credenciais is Base64 of UTF-8 text split on ';', e.g. decoded "u1;p1" gives b64[0]
            // "u1" and b64[1] "p1".
            var credenciais = Convert.FromBase64String(Retorno.Credenciais);
            var b64 = System.Text.Encoding.UTF8.GetString(credenciais, 0, credenciais.Length).Split(';');

            if (b64.Length <= 1)
            {
                // Without a separator there is no password part. When called from the selection
                // handler, this empty-message exception lands in its catch, which shows the
                // generic alert.
                throw new Exception("");
            }

            // The password part is passed on as Base64 of its UTF-8 bytes, e.g. "p1" becomes
            // "cDE=", and RealizarLogin also stores that value in PasswordBowtie.
            var senhaconvertidaBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(b64[1]));
            
            RealizarLogin(b64[0], senhaconvertidaBase64);
        }
        #endregion
    }
}
