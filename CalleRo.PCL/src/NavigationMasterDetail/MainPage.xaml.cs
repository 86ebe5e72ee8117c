/*
 * Builds the app's master-detail shell. On construction it reads the logged-in user's assessment
 * flags to choose the footer text, the footer icon and the first detail page. It shows the Bowtie
 * and LOTO menu entries when their parameter strings mark them active, and it subscribes to
 * messages that toggle swipe and handle session expiry. Each menu tap handler clears every
 * highlight through LimparSelecao, marks its own entry with ClassId "1" and a dark background,
 * then calls MenuItemClicked. MenuItemClicked builds the chosen page, passing this MainPage to its
 * constructor.
 */
using CalleRo.PCL;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using System;
using Xamarin.Forms;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.TESTES;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Pages.BowTiePages;
using CalleRo.PCL.Pages.LOTOPages;
using CalleRo.PCL.Langs;
using NavigationMasterDetail.MenuItems;
using CalleRo.PCL.Dados;

namespace CalleRo.NavigationMasterDetail
{
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// These flags are cached from App.UsuarioLogado in ConfigInicial and choose the home page
        /// both at startup and when Inicio is tapped.
        /// </summary>
        private bool SELSAVIO;
        private bool WCM;
        private bool Prediction;
        private bool WCMOpcoes;

        /// <summary>
        /// ConfigInicial must run after InitializeComponent, because it writes to footer controls
        /// and menu entries created there.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            ConfigInicial();
            ConfigurarExpiracaoUsuario();
        }

        void ConfigInicial()
        {
            ConfigurarMessagingCenter();

            // SELSAVIO is true when the user has none of the four model flags, or has
            // AssessmentORLAPAWCM; a user with only PredictionWCM gets false here.
            SELSAVIO = !App.UsuarioLogado.AssessmentWCMOpcoes && !App.UsuarioLogado.AssessmentORLAPAWCM && !App.UsuarioLogado.AssessmentWCM && !App.UsuarioLogado.PredictionWCM || App.UsuarioLogado.AssessmentORLAPAWCM;
            WCM = App.UsuarioLogado.AssessmentWCM;
            Prediction = App.UsuarioLogado.PredictionWCM;
            WCMOpcoes = App.UsuarioLogado.AssessmentWCMOpcoes;

            // WCM or WCMOpcoes wins over Prediction. For example, WCM=false, WCMOpcoes=false and
            // Prediction=true give "ModeloPrediction", and all three false give "ModeloRLAPA".
            var str = WCM || WCMOpcoes ? "ModeloAssessment" : Prediction ? "ModeloPrediction" : "ModeloRLAPA";

            txtFooter.Text = LangHelperPCL.GetText(str);
            // Only AssessmentWCM selects the red icon, so a WCMOpcoes-only user gets the green one
            // alongside the ModeloAssessment text.
            imgFooter.Source = WCM ? "checkedVermelho.png" : "checkedVerde.png";

            // Only the first ';'-separated pair is examined. "ATIVO=1;X=2" shows the Bowtie entry,
            // but "X=2;ATIVO=1" does not. A first pair without '=' makes valor[1] throw, and the
            // empty catch leaves the entry hidden.
            try
            {
                var p = App.UsuarioLogado.Config.BowtieParametros;
                if (!string.IsNullOrEmpty(p))
                {
                    var valores = p.Split(';');
                    if (valores.Length > 0)
                    {
                        var valor = valores[0].Split('=');
                        if (valor.Length > 0)
                        {
                            if (valor[0] == "ATIVO" && valor[1] == "1")
                            {
                                StkBtnBowtie.IsVisible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Same parsing as the Bowtie block, applied to LOTOParametros to show the LOTO entry.
            try
            {
                var p = App.UsuarioLogado.Config.LOTOParametros;
                if (!string.IsNullOrEmpty(p))
                {
                    var valores = p.Split(';');
                    if (valores.Length > 0)
                    {
                        var valor = valores[0].Split('=');
                        if (valor.Length > 0)
                        {
                            if (valor[0] == "ATIVO" && valor[1] == "1")
                            {
                                stkBtnLoto.IsVisible = true;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }


            // A Prediction-only user matches neither branch and gets the prediction home.
            if (SELSAVIO)
            {
                Detail = new NavigationPage(new InicioPage(this));
            }
            else if (WCM || WCMOpcoes)
            {
                Detail = new NavigationPage(new InicioPageWCM(this));
            }
            else Detail = new NavigationPage(new PredictionPage(this));

            // SwitchInternet_Toggled repeats this connection check whenever the simulated-offline
            // switch changes.
            InternetAuxiliar.CheckarConexao();
        }

        void ConfigurarMessagingCenter()
        {
            // Subscribe registers App.Mensageira as the subscriber, so this Unsubscribe removes
            // any earlier HabilitarSwipe handler, including one from a previously built MainPage.
            // Only the newest page then reacts, and the message's bool directly turns the drawer
            // swipe gesture on or off.
            MessagingCenter.Unsubscribe<Mensageira, bool>(App.Mensageira, "HabilitarSwipe");
            MessagingCenter.Subscribe<Mensageira, bool>(App.Mensageira, "HabilitarSwipe", (sender, Habilitar) =>
            {
                IsGestureEnabled = Habilitar;
            });
        }

        void ConfigurarExpiracaoUsuario()
        {
            lblUsuario.Text = App.UsuarioLogado.UserName;

            // The expiry is shown only for users that UsuarioAuxiliar reports as expirable,
            // formatted day/month/year with 24-hour time.
            if (UsuarioAuxiliar.CheckarUsuarioExpiravel(App.UsuarioLogado))
            {
                var expiracao = App.UsuarioLogado.Expiracao;
                stkExpiracao.IsVisible = true;
                lblExpiracao.Text = expiracao.ToString("dd/MM/yyyy HH:mm");
            }

            // Same unsubscribe-then-subscribe pattern as HabilitarSwipe, so only the latest
            // MainPage handles session expiry.
            MessagingCenter.Unsubscribe<Mensageira>(App.Mensageira, "UsuarioExpirado");
            MessagingCenter.Subscribe<Mensageira>(App.Mensageira, "UsuarioExpirado", (sender) =>
            {
                UsuarioExpirado();
            });
        }

        /// <summary>
        /// After the user dismisses the alert, this clears the stored hierarchy, logs out through
        /// the platform service, empties both repositories and then shows the login page modally.
        /// </summary>
        async void UsuarioExpirado()
        {
            await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("txtSessaoExpirada"), LangHelperPCL.GetText("BotaoAlerta"));

            var deviceLogout = DependencyService.Get<ISalvaUsuario>();
            Unidade.Hierarquia = null;
            deviceLogout.Logout();
            VariaveisRepository.DeleteAll();
            ConfiguracaoControleRepository.DeleteAll();
            await Navigation.PushModalAsync(new CalleRo.LoginPage());
        }

        private void Inicio_Tapped(object sender, EventArgs e)
        {
            try
            {
                // ClassId "1" marks the entry as already selected, so a repeat tap returns without
                // rebuilding the page.
                if (this.stkBtnInicio.ClassId == "1")
                    return;

                LimparSelecao();
                this.stkBtnInicio.BackgroundColor = Color.FromHex("1A1818");
                this.stkBtnInicio.ClassId = "1";

                // The second branch runs only when SELSAVIO is false, so its own SELSAVIO test never
                // decides anything.
                if (SELSAVIO)
                {
                    MenuItemClicked(typeof(InicioPage));
                }
                else if (SELSAVIO || WCM || Prediction || WCMOpcoes)
                {
                    // A Prediction-only user reaches this line and gets InicioPage, not the
                    // PredictionPage shown at startup.
                    MenuItemClicked(WCM || WCMOpcoes ? typeof(InicioPageWCM) : typeof(InicioPage));
                }
                else
                {
                    MenuItemClicked(typeof(InicioPage));
                }
            }
            catch (Exception) { }
        }

        private void Bowtie_Tapped(object sender, EventArgs e)
        {
            // Unlike the other handlers, this one leaves the selection alone. It only shows or
            // hides the Minhas Ações sub-entry, and it does nothing while that sub-entry is
            // selected.
            if (this.stkBtnBowtieMinhaAcoes.ClassId == "1")
                return;

            this.stkBtnBowtieMinhaAcoes.IsVisible = !this.stkBtnBowtieMinhaAcoes.IsVisible;
        }

        private void BowtieMinhasAcoes_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (this.stkBtnBowtieMinhaAcoes.ClassId == "1")
                    return;

                LimparSelecao();
                this.stkBtnBowtieMinhaAcoes.IsVisible = true;
                this.stkBtnBowtieMinhaAcoes.BackgroundColor = Color.FromHex("1A1818");
                this.stkBtnBowtieMinhaAcoes.ClassId = "1";

                // A null result from GetBowtie means no access. The alert is shown without
                // awaiting it, and the current detail page stays, although the sub-entry remains
                // highlighted.
                App.BowtieLogin = LoginService.GetBowtie(App.UsuarioLogado.Config.BowtieLoginURL);
                if (App.BowtieLogin == null)
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Você não tem acesso a essa tela - tem que confirmar com o Rogério.", LangHelperPCL.GetText("BotaoAlerta"));
                    return;
                }
                MenuItemClicked(typeof(InicioBowtiePage));
            }
            catch (Exception) { }
        }

        private void LOTO_Tapped(object sender, EventArgs e)
        {
            if (this.stkBtnLoto.ClassId == "1")
                return;

            LimparSelecao();
            this.stkBtnLoto.BackgroundColor = Color.FromHex("1A1818");
            this.stkBtnLoto.ClassId = "1";
            MenuItemClicked(typeof(InicioPageLOTO));
        }

        private void RelatarProblema_Tapped(object sender, EventArgs e)
        {
            if (this.stkBtnRelatar.ClassId == "1")
                return;

            LimparSelecao();
            this.stkBtnRelatar.BackgroundColor = Color.FromHex("1A1818");
            this.stkBtnRelatar.ClassId = "1";

            MenuItemClicked(typeof(SuportePage));
        }

        private void Sair_Tapped(object sender, EventArgs e)
        {
            if (this.stkBtnSair.ClassId == "1")
                return;

            LimparSelecao();
            this.stkBtnSair.BackgroundColor = Color.FromHex("1A1818");
            this.stkBtnSair.ClassId = "1";

            MenuItemClicked(typeof(LogoutPage));
        }

        /// <summary>
        /// Resets every menu entry to unselected and hides the Bowtie sub-entry.
        /// BowtieMinhasAcoes_Tapped shows it again when it is the entry being selected.
        /// </summary>
        private void LimparSelecao()
        {
            this.stkBtnInicio.BackgroundColor = Color.Transparent;
            this.stkBtnInicio.ClassId = "0";
            this.stkBtnBowtieMinhaAcoes.BackgroundColor = Color.Transparent;
            this.stkBtnBowtieMinhaAcoes.ClassId = "0";
            this.stkBtnLoto.BackgroundColor = Color.Transparent;
            this.stkBtnLoto.ClassId = "0";
            this.stkBtnRelatar.BackgroundColor = Color.Transparent;
            this.stkBtnRelatar.ClassId = "0";
            this.stkBtnSair.BackgroundColor = Color.Transparent;
            this.stkBtnSair.ClassId = "0";

            this.stkBtnBowtieMinhaAcoes.IsVisible = false;
        }

        /// <summary>
        /// Page needs a public constructor that accepts this MainPage, because
        /// Activator.CreateInstance passes it; otherwise that call throws. While a sync runs, the
        /// drawer closes and navigation is refused, but the caller has already moved the highlight.
        /// A null Page just closes the drawer.
        /// </summary>
        void MenuItemClicked(Type Page)
        {
            if (App.Sincronizando)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aguarde o sincronismo terminar", LangHelperPCL.GetText("BotaoAlerta"));
                IsPresented = false;
                return;
            }

            IsPresented = false;
            if (Page != null)
                Detail = new NavigationPage((Xamarin.Forms.Page)Activator.CreateInstance(Page, this));
        }

        private void SwitchInternet_Toggled(object sender, ToggledEventArgs e)
        {
            // e.Value true simulates the network being off, and the connection check is rerun with
            // the new value.
            App.SimularNetDesligada = e.Value;
            InternetAuxiliar.CheckarConexao();
        }
    }
}
