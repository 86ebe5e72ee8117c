/*
 * A screen that creates a new task (a Unidade with Tipo 1) under the unit it receives, from a
 * chosen characterization (TarefaCaracterizacao), a headcount and a list of linked environments.
 * ComboTarefa.Tag holds the full characterization list at first, and later the single
 * characterization the user picked. On save the page builds and validates the Unidade. With
 * internet it sends it through SyncService and stores the server's result on the callback; without
 * internet it inserts it locally. On success it raises EventoBotaoSalvar with the saved Unidade as
 * sender, drops its App.InternetAlteradaStatus subscription and pops itself.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Callero.Service;
using CalleRo.Domain.Enums;
using Xamarin.Forms.PlatformConfiguration;
using CalleRo.PCL.EvenArgs;
using System.Threading.Tasks;
using Plugin.DeviceInfo;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TarefaPage : ContentPage
    {
        #region "Propriedades"

        /// <summary>
        /// Raised after a successful save, either offline or after sync, with the saved Unidade
        /// passed as the sender rather than this page.
        /// </summary>
        public delegate void OnSalvar(object sender, System.EventArgs e);
        public event OnSalvar EventoBotaoSalvar;

        /// <summary>
        /// The logged-in user's permission entry for the "CARACTERIZACAO" screen, or null when the
        /// user has none; it decides whether new characterizations can be added.
        /// </summary>
        CalleRo.Domain.Entidades.GenericaModalidade.Permissao _permissao { get; set; }

        /// <summary>
        /// Environments linked to the task being created; shown in LVAmbiente and turned into the
        /// Ambientes string by RetornarAmbientes.
        /// </summary>
        public List<ListViewObject> List { get; set; }

        private Unidade UnidadeSelecionada { get; set; }

        private bool Sincronizando_ = false;
        /// <summary>
        /// Every assignment also shows or hides the sync popup through MostrarLoadingFrame, so
        /// setting it to false is enough to remove the popup and re-enable the page.
        /// </summary>
        private bool Sincronizando
        {
            get
            {
                return Sincronizando_;
            }
            set
            {
                Sincronizando_ = value;
                MostrarLoadingFrame(value);
            }
        }

        /// <summary>
        /// Sync popup, created on first display and then reused by toggling its Sincronismo flag.
        /// </summary>
        public CalleRoPopUpFrame Frame { get; set; }

        /// <summary>
        /// Row shown in the environment list: OID is the environment's OID as a string and is used
        /// to find the row on removal.
        /// </summary>
        public class ListViewObject
        {
            public string OID { get; set; }

            public string Ambiente { get; set; }
        }
        #endregion

        #region "Metodos"

        /// <summary>
        /// Unidade is the parent unit; its Hierarquia is displayed and its OID becomes the new
        /// task's Superior.
        /// </summary>
        public TarefaPage(Unidade Unidade)
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "");
            pkHierarquia.Text = Unidade.Hierarquia;
            this.UnidadeSelecionada = Unidade;

            this.List = new List<ListViewObject>();

            // Tag starts as the whole List<TarefaCaracterizacao>; later handlers replace it with
            // one TarefaCaracterizacao, so its type depends on what the user has done.
            ComboTarefa.Tag = TarefaCaracterizacaoRepository.GetList();

            _permissao = App.UsuarioLogado.Permissoes?.Where(x => x.Tela == "CARACTERIZACAO").FirstOrDefault();

            // The add button stays visible only when a permission entry exists and it grants
            // Criar.
            if (_permissao == null || !_permissao.Criar)
            {
                BtnAdicionarTarefa.IsVisible = false;
            }

            // Sets the connectivity icon from the current state before subscribing, so it is right
            // as soon as the page opens.
            App_InternetAlteradaStatus(App.Internet);
            App.InternetAlteradaStatus += new App.AlteracaoInternetDelegate(App_InternetAlteradaStatus);
        }

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection after a tap so the row does not stay highlighted.
            LVAmbiente.SelectedItem = null;
        }

        private void ComboTarefa_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CalleRoPicker Picker = sender as CalleRoPicker;
            // Reads Tag as the characterization list and matches on the picker's displayed text;
            // Tag then becomes the first match, or null when nothing matches.
            var Tarefa = ((List<TarefaCaracterizacao>)Picker.Tag).Where(x => x.Descricao == Picker.SelectedItem.ToString()).ToList();

            ComboTarefa.Tag = Tarefa != null && Tarefa.Count > 0 ? Tarefa[0] : null;
        }

        private void AdicionarTarefa_Tapped(object sender, System.EventArgs e)
        {
            // The overlay stays up until OnDisappearing hides it once the pushed page covers this
            // one.
            loadingGrid.IsVisible = true;


            // Builds the page off the UI thread, then subscribes to its save event and navigates
            // on the main thread, where navigation has to happen.
            Task.Run(() =>
            {
                  AdicionarTarefaPage Page = new AdicionarTarefaPage(UnidadeSelecionada);

                  Device.BeginInvokeOnMainThread(() =>
                  {
                      Page.EventoBotaoSalvar += this.Page_EventoBotaoSalvar;
                      this.Navigation.PushAsync(Page);
                  });

            });
            
        }

        /// <summary>
        /// Receives the characterization created in AdicionarTarefaPage as the sender.
        /// InserirTarefa returning false is treated as "already exists" and shown as an alert, and
        /// the combo is left unchanged.
        /// </summary>
        private void Page_EventoBotaoSalvar(object sender, System.EventArgs e)
        {
            try
            {
                var Caracterizacao = sender as TarefaCaracterizacao;

                if (!TarefaCaracterizacaoRepository.InserirTarefa(Caracterizacao))
                    throw new Exception(LangHelperPCL.GetText("MsgErroTarefaExistente"));

                ComboTarefa.Text = Caracterizacao.Descricao;
                ComboTarefa.Tag = Caracterizacao;
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message ?? "", LangHelperPCL.GetText("LOGIN_BOTAOOK"));
            }
        }

        /// <summary>
        /// Returns "OK" or the first localized error found. The first check fails when Descricao is
        /// empty, Caracterizacao is empty, or a non-WCM user has no Ambientes. The second fails
        /// when NumeroPessoas is negative, for example -1. The third fails when the repository
        /// already holds this description under the same parent.
        /// </summary>
        public string ValidarUnidade(Unidade Unidade)
        {
            var Validacao = "OK";
            if (string.IsNullOrEmpty(Unidade.Descricao) || (!App.UsuarioLogado.AssessmentWCM && string.IsNullOrEmpty(Unidade.Ambientes) || string.IsNullOrEmpty(Unidade.Caracterizacao)))
                Validacao = LangHelperPCL.GetText("MsgErroObjetoIncompleto");
            else if (Unidade.NumeroPessoas < 0)
                Validacao = LangHelperPCL.GetText("MsgErroNumPessoasIncorreto");
            else if (UnidadeRepository.RetornarDescricao(Unidade.Descricao, Unidade.Superior) != null)
                Validacao = LangHelperPCL.GetText("MsgErroTarefaAssociadaProcesso");

            return Validacao;
        }

        /// <summary>
        /// Joins the linked OIDs with a trailing comma after each; OIDs 3 and 7 give "3,7,", and an
        /// empty list gives "".
        /// </summary>
        public string RetornarAmbientes()
        {
            var ambientes = "";
            foreach (var item in List)
            {
                ambientes = ambientes + item.OID + ",";
            }
            return ambientes;
        }

        private void VincularAmbiente_Tapped(object sender, System.EventArgs e)
        {
            // Passes every environment plus the OIDs already linked, so the list page knows the
            // current selection.
            ComboListPage AmbienteTela = new ComboListPage(AmbienteRepository.Get(), this.List.Select(x => x.OID).ToList());
            AmbienteTela.ItemSelecionado += new ComboListPage.OnItemSelecionado(AmbienteTela_ItemSelecionado);
            Navigation.PushAsync(AmbienteTela);
        }

        private void AmbienteTela_ItemSelecionado(object sender, PCL.EvenArgs.ItemSelecionadoEventArgs e)
        {
            // ListViewObject is a plain List without change notification, so ItemsSource is set to
            // null and back to force LVAmbiente to redraw.
            List.Add(new ListViewObject() { Ambiente = ((Ambiente)e.ItemSelecionado).Descricao, OID = ((Ambiente)e.ItemSelecionado).OID.ToString() });
            LVAmbiente.ItemsSource = null;
            LVAmbiente.ItemsSource = List;
        }

        /// <summary>
        /// The delete image's ClassId carries the row's OID; only the first matching row is
        /// removed, then the list is rebound to refresh it.
        /// </summary>
        private void ApagarAmbiente_Tapped(object sender, System.EventArgs e)
        {
            var image = sender as CalleRoImage;


            string OID = image.ClassId;
            if (List != null && List.Count > 0)
            {
                var Ambiente = List.Where(x => x.OID == OID).ToList();

                if (Ambiente != null && Ambiente.Count > 0)
                    List.Remove(Ambiente[0]);

                LVAmbiente.ItemsSource = null;
                LVAmbiente.ItemsSource = List;
            }

        }

        /// <summary>
        /// Stores the chosen characterization in Tag, where menuSalvar reads it, and shows its
        /// description.
        /// </summary>
        private void TarefaTela_ItemSelecionado(object sender, ItemSelecionadoEventArgs e)
        {
            ComboTarefa.Tag = ((TarefaCaracterizacao)e.ItemSelecionado);
            ComboTarefa.Text = ((TarefaCaracterizacao)e.ItemSelecionado).Descricao;
        }

        /// <summary>
        /// Focus followed by Unfocus stops the field from keeping input focus, so tapping it only
        /// opens the list page.
        /// </summary>
        private void ComboTarefa_Focused(object sender, FocusEventArgs e)
        {
            loadingGrid.IsVisible = true;

            ComboTarefa.Focus();
            ComboTarefa.Unfocus();

            Task.Run(() =>
            {
                // Loads the characterizations twice: once as the items, and once to pass all their
                // OIDs as the second argument.
                ComboListPage TarefaTela = new ComboListPage(TarefaCaracterizacaoRepository.Get(), TarefaCaracterizacaoRepository.Get().Select(x => x.OID.ToString()).ToList());
                Device.BeginInvokeOnMainThread(() =>
                {
                    TarefaTela.ItemSelecionado += new ComboListPage.OnItemSelecionado(TarefaTela_ItemSelecionado);
                    this.Navigation.PushAsync(TarefaTela);
                });
            });

        }

        /// <summary>
        /// Any exception thrown while building or validating the task lands in the outer catch and
        /// is shown as an alert. That includes an empty TXTNumeroPessoas, since Convert.ToInt32("")
        /// throws a FormatException.
        /// </summary>
        private void menuSalvar_Clicked(object sender, System.EventArgs e)
        {
            Unidade Unidade;

            try
            {
                // Caracterizacao refers to the characterization's server OID, for example "15".
                // When the OID is still 0 because it exists only on the device, its MobileID is
                // used instead.
                Unidade = new Unidade()
                {
                    OID = 0,
                    Tipo = 1,
                    Descricao = ((TarefaCaracterizacao)ComboTarefa.Tag).Descricao,
                    Superior = Convert.ToInt32(UnidadeSelecionada.OID),
                    SYNC_DATE = DateTime.UtcNow.ToString("o"),
                    Ambientes = RetornarAmbientes(),
                    MobileID = Guid.NewGuid().ToString(),
                    Caracterizacao = ((TarefaCaracterizacao)ComboTarefa.Tag).OID == 0 ? ((TarefaCaracterizacao)ComboTarefa.Tag).MobileID : ((TarefaCaracterizacao)ComboTarefa.Tag).OID.ToString(),
                    NumeroPessoas = Convert.ToInt32(TXTNumeroPessoas.Text),
                    UsuarioCadastro = App.UsuarioLogado.UserName,
                    NovoRegistro = true,
                };

                // WCM users get a TarefaWCM linked to the new task through its MobileID, because
                // the task has no server OID yet.
                if (App.UsuarioLogado.AssessmentWCM)
                {
                    Unidade.TarefaWCM = new TarefaWCM();
                    Unidade.TarefaWCM.Tarefa = Unidade.MobileID;
                    Unidade.TarefaWCM.SYNC_DATE = DateTime.UtcNow;
                    Unidade.TarefaWCM.UsuarioAlteracao = App.UsuarioLogado.UserName;
                }

                if (ComboTarefa.Tag == null)
                    throw new Exception(LangHelperPCL.GetText("MsgErroObjetoIncompleto"));

                var Validacao = ValidarUnidade(Unidade);
                if (Validacao != "OK")
                    throw new Exception(Validacao);

                // Online, the task is sent to the server and the local copy is written from the
                // server's reply; offline, it is inserted locally right away.
                if (App.Internet)
                {
                    //Abre o Popup
                    IniciarSincronismoSELSAVIOTarefa(Unidade, ((TarefaCaracterizacao)ComboTarefa.Tag));
                }
                else
                {
                    loadingGrid.IsVisible = true;


                    // The local inserts run off the UI thread. On failure, the overlay is hidden
                    // and the error is shown on the main thread, and the page stays open.
                    Task.Run(() =>
                    { 
                        try
                        {
                            UnidadeRepository.Insert(Unidade);
                            TarefaWCMRepository.Insert(Unidade.TarefaWCM);
                        }
                        catch (Exception ExInsert)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                loadingGrid.IsVisible = false;
                                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ExInsert.Message, LangHelperPCL.GetText("LOGIN_BOTAOOK"));
                            });
                            return;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                           
                            // Unsubscribes before leaving so the app-wide connectivity event no
                            // longer refers to this page.
                            App.InternetAlteradaStatus -= new App.AlteracaoInternetDelegate(App_InternetAlteradaStatus);
                            EventoBotaoSalvar?.Invoke(Unidade, e);
                            this.Navigation.PopAsync();
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                loadingGrid.IsVisible = false;
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("LOGIN_BOTAOOK"));
            }
        }

        /// <summary>
        /// Setting Sincronizando disables and dims the page until a sync callback resets it.
        /// </summary>
        private void IniciarSincronismoSELSAVIOTarefa(Unidade tarefa, TarefaCaracterizacao Tcaracterizacao)
        {
            Sincronizando = true;

            // The characterization is sent along only when it is local-only (OID 0 with a
            // MobileID), so the server can create it together with the task; otherwise it is null.
            var SELSAVIOTarefa_ = new SELSAVIOTarefa()
            {
                Tarefa = tarefa,
                Caracterizacao = (Tcaracterizacao.OID == 0 && !string.IsNullOrEmpty(Tcaracterizacao.MobileID)) ? Tcaracterizacao : null,
                Username = App.UsuarioLogado.UserName
            };

            Task.Run(() =>
            {
                // A fresh SyncService is used for each save, and its finish and error events carry
                // the result back to this page.
                SyncService syncService = new SyncService();
                syncService.SyncIndividualFinish += new SyncService.SyncIndividualDelegate(Service_SyncFininshed);
                syncService.SyncIndividualErro += new SyncService.ErroSyncIndividual(Service_SyncError);
                syncService.SincronismoIndividualSELSAVIOTarefa(SELSAVIOTarefa_);
            });

        }

        /// <summary>
        /// Called from the sync thread, so all work is moved to the main thread. Server maintenance
        /// or changed TAREFA/CARACTERIZACAO permissions stop the save with a popup and leave the
        /// page open.
        /// </summary>
        private void Service_SyncFininshed(object Obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (App.ServidorEmManutencao)
                    {
                        MostrarLoadingFrame(false);
                        Sincronizando = false;
                        PopUpInfo.MostrarMsgServidorManutencao();
                    }
                    else if (App.PermissoesTelasAlteradas.Contains("TAREFA") || App.PermissoesTelasAlteradas.Contains("CARACTERIZACAO"))
                    {
                        Sincronizando = false;
                        PopUpInfo.MostrarMsgPermissoesAlteradas();
                    }
                    else
                    {
                        var resultadoSync = Obj as SELSAVIOTarefa;
                        if (resultadoSync != null)
                        {

                            // The server's task gets Tipo 1 and the combo's description before it
                            // is stored locally, and the characterization is updated from the
                            // server's copy through AlterarComMobile.
                            var Tarefa = resultadoSync.Tarefa;
                            Tarefa.Tipo = 1;
                            Tarefa.Descricao = ((TarefaCaracterizacao)ComboTarefa.Tag).Descricao;
                            UnidadeRepository.Insert(Tarefa);

                            TarefaCaracterizacaoRepository.AlterarComMobile(resultadoSync.Caracterizacao);

                            // Re-reads the stored task by OID and type 1. The WCM record and the
                            // saved event use this stored copy.
                            Unidade TarefaDigitada = UnidadeRepository.RetornarPorOIDeTipo(Tarefa.OID, 1);

                            if (App.UsuarioLogado.AssessmentWCM)
                            {
                                TarefaWCMRepository.Insert(new TarefaWCM()
                                {
                                    Tarefa = TarefaDigitada.OID.ToString(),
                                    Registro = StatusRegistro.NovoOuAtualizado,
                                    MobileID = Guid.NewGuid().ToString()
                                });
                                TarefaDigitada.TarefaWCM = TarefaWCMRepository.RetornarPorOID(TarefaDigitada.OID.ToString());
                                // Keeps the in-memory WCM list in step with the record just
                                // inserted.
                                TarefaWCMAuxiliar.TodasTarefasWCM.Add(TarefaDigitada.TarefaWCM);
                            }

                            MostrarLoadingFrame(false);
                            Sincronizando = false;
                            AuxiliarGeral.SalvarLogErroBanco("Sincronismo realizado com sucesso, Versao aplicativo: " + CrossDeviceInfo.Current.AppVersion, resultadoSync.DataHorarioDispositivo, "Tarefa");
                            EventoBotaoSalvar?.Invoke(TarefaDigitada, new System.EventArgs());

                            App.InternetAlteradaStatus -= new App.AlteracaoInternetDelegate(App_InternetAlteradaStatus);
                            this.Navigation.PopAsync();
                        }
                        else
                        {
                            // A result of the wrong type or null ends up in the catch below, which
                            // shows this message and keeps the page open.
                            throw new Exception("Não foi possível salvar essa unidade, por favor tente mais tarde.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Sincronizando = false;
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                }
            });
        }

        /// <summary>
        /// When the server returned specific errors, they go to App.ErrorMessage and the error log
        /// page is pushed on top, and this page and its subscription stay. A general failure shows
        /// Mensagem, unsubscribes and pops.
        /// </summary>
        private void Service_SyncError(string Mensagem, List<string> ErrosRetorno)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MostrarLoadingFrame(false);
                Sincronizando = false;

                if (ErrosRetorno.Count > 0)
                {
                    App.ErrorMessage = ErrosRetorno.Select(x => new SyncErrorResult(LangHelperPCL.GetText("TituloAlerta"), x)).ToList();
                    this.Navigation.PushAsync(new LogErrosSyncPage());
                    return;
                }

                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("BotaoAlerta"));
                App.InternetAlteradaStatus -= new App.AlteracaoInternetDelegate(App_InternetAlteradaStatus);
                this.Navigation.PopAsync();
            });
        }

        /// <summary>
        /// Disables the whole page and dims stckTarefa while showing; the popup is added to
        /// absTarefa on show and removed on hide.
        /// </summary>
        private void MostrarLoadingFrame(bool mostrar)
        {
            this.IsEnabled = !mostrar;
            stckTarefa.Opacity = mostrar ? 0.4 : 1;

            if (mostrar)
            {
                // The popup text is the localized lblSyncing string with its dots removed.
                var texto = LangHelperPCL.GetText("lblSyncing").Replace(".", "");
                var imagens = new string[] { "uploadcloud.png", "downloadcloud.png" };

                if (Frame == null)
                    Frame = new CalleRoPopUpFrame(texto, imagens, mostrar);
                else
                    Frame.Sincronismo = mostrar;

                Frame.AnimarPopUp();
                this.absTarefa.Children.Add(Frame);
            }
            else
            {
                this.absTarefa.Children.Remove(Frame);

                if (Frame != null)
                    Frame.Sincronismo = false;
            }
        }
        #endregion

        #region "Eventos tela"

        /// <summary>
        /// Tapping the connectivity icon explains the current state in an alert.
        /// </summary>
        private void imgConectividade_Clicked(object sender, System.EventArgs e)
        {
            if (App.Internet)
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("InternetON"), LangHelperPCL.GetText("BotaoAlerta"));
            else
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("InternetOFF"), LangHelperPCL.GetText("BotaoAlerta"));
        }

        /// <summary>
        /// Handles App.InternetAlteradaStatus and swaps the icon to match the new state.
        /// </summary>
        private void App_InternetAlteradaStatus(bool Status)
        {
            imgConectividade.Source = Status ? "connection_on.png" : "connection_off.png";
        }

        /// <summary>
        /// Always returns true so the system does not pop the page itself. While PopUpInfo is
        /// visible the back press is ignored; otherwise it follows the toolbar's back path.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (PopUpInfo.IsVisible)
                return true;

            CalleRoToolbar_VoltarClicked(this, new System.EventArgs());
            return true;
        }

        /// <summary>
        /// Runs whenever another page covers this one, which clears the overlay set before pushing
        /// the list and add pages.
        /// </summary>
        protected override void OnDisappearing()
        {
            loadingGrid.IsVisible = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Shows the overlay and waits 200 ms before popping the page.
        /// </summary>
        private async void CalleRoToolbar_VoltarClicked(object sender, System.EventArgs e)
        {
            loadingGrid.IsVisible = true;
            await Task.Delay(200);
            await this.Navigation.PopAsync();
        }
        #endregion

    }

}
