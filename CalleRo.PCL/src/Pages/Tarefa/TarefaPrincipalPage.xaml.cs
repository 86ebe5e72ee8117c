using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Langs;
using Callero.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceInfo;
using CalleRo.Domain.Entidades.GenericaModalidade;

namespace CalleRo.PCL.Pages.Tarefa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TarefaPrincipalPage : ContentPage
    {
        /// <summary>
        /// Evento essencial para retornar unidade criada na tela
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void OnSalvar(object sender, EventArgs e);
        public event OnSalvar EventoBotaoSalvar;
        #region Propriedades Administrativas

        /// <summary>
        /// Prop que guarda a unidade atual que está cadastrando a tarefa no Assessment
        /// </summary>
        public Unidade UnidadeSuperior { get; set; }

        /// <summary>
        /// Variaveis auxiliares para as propriedades MostrarChips e MostrarLabelChips
        /// </summary>
        private bool _MostrarChips { get; set; }
        private bool _MostrarLabelChips { get; set; }
        
        /// <summary>
        /// Propriedade que manipula quando os chips de ambientes devem aparecer ou não
        /// </summary>
        public bool MostrarChips
        {
            get { return _MostrarChips; }
            set
            {
                _MostrarChips = value;
                // Setting MostrarChips always sets MostrarLabelChips to the opposite value, so
                // either the chips or the "Nenhum ambiente selecionado" label is shown, never
                // both.
                MostrarLabelChips = !value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Propriedade que manipula quando a Label de nenhum ambiente selecionado deve aparecer ou não
        /// </summary>
        public bool MostrarLabelChips
        {
            get { return _MostrarLabelChips; }
            set
            {
                _MostrarLabelChips = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Variaveis auxiliares para a propriedade Sincronizando
        /// </summary>
        private bool Sincronizando_ { get; set; }

        /// <summary>
        /// Propriedade que guarda o estado do sincronismo
        /// </summary>
        private bool Sincronizando
        {
            get { return Sincronizando_; }
            set
            {
                Sincronizando_ = value;
                // This setter also shows or hides the loading frame, so setting Sincronizando =
                // true is enough to block the page during a sync.
                MostrarLoadingFrame(value);
            }
        }

        /// <summary>
        /// Frame responsável por fazer a aparição do PopUp de Sync dentro da página
        /// </summary>
        public CalleRoPopUpFrame Frame { get; set; }

        #endregion
        #region Propriedades de Negócio

        /// <summary>
        /// Objeto que guarda a Caracterização que o usuário escolheu
        /// </summary>
        private TarefaCaracterizacao _TarefaCaracterizacao { get; set; }
        public TarefaCaracterizacao TarefaCaracterizacao { get { return _TarefaCaracterizacao; } set { _TarefaCaracterizacao = value; OnPropertyChanged(); } }

        /// <summary>
        /// Objeto que guarda a Lista de Ambientes que o usuário escolheu
        /// </summary>
        private List<Ambiente> _Ambientes { get; set; }
        /// <summary>
        /// Visibility is recomputed only when a new list is assigned. Adding to or removing from
        /// the current list in place does not update MostrarChips or raise PropertyChanged.
        /// </summary>
        public List<Ambiente> Ambientes { get { return _Ambientes; } set { _Ambientes = value; MostrarChips = _Ambientes != null && _Ambientes.Count > 0; OnPropertyChanged(); } }
        
        /// <summary>
        /// Propriedade que guarda as permissões da tela atual
        /// </summary>
        private Permissao Permissao { get; set; }
        #endregion

        public TarefaPrincipalPage(Unidade Unidade)
        {
            InitializeComponent();
            this.UnidadeSuperior = Unidade;
        }

        private void Teste_DescendantRemoved(object sender, ElementEventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // SetarConfiguracoes runs on the UI thread, so the setters it calls raise
            // PropertyChanged from the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                this.SetarConfiguracoes();
            });
        }

        /// <summary>
        /// Método de configurações iniciais da página
        /// </summary>
        public async void SetarConfiguracoes()
        {
            try
            {
                // Ambientes must not be null, because BTNAvancar_Tapped and
                // AdicionarAmbiente_Tapped call Select on it without a null check.
                this.Ambientes = this.Ambientes == null ? new List<Ambiente>() : this.Ambientes;
                //Se a tarefa estiver nula, limpa os elementos da tela
                if (this.TarefaCaracterizacao == null)
                {
                    // The placeholder object makes the dropdown label show a prompt text. It is
                    // replaced when the user picks a task on TarefaCaracterizacaoPage. Its text is
                    // set before it is assigned, as the binding reads it at once on the UI thread.
                    var Placeholder = new TarefaCaracterizacao();
                    Placeholder.SetarDescricao("Selecione uma tarefa existente");
                    this.TarefaCaracterizacao = Placeholder;
                }
            }
            catch (Exception Ex)
            {
                await DisplayAlert("Info", "Erro: " + Ex.Message, "OK");
            }
        }

        private void AdicionarTarefa_Tapped(object sender, EventArgs e)
        {
            try
            {
                //Abre página nova de cadastro de tarefa
                TarefaCaracterizacaoPage Pagina = new TarefaCaracterizacaoPage(this.UnidadeSuperior);
                Pagina.EventCaracterizacao += TarefaCaracterizacaoPage_EventCaracterizacao;
                Navigation.PushAsync(Pagina);
            }
            catch (Exception Ex)
            {
                DisplayAlert("Info", "Erro: " + Ex.Message, "OK");
            }
        }

        private void TarefaCaracterizacaoPage_EventCaracterizacao(TarefaCaracterizacao Tarefa)
        {
            try
            {
                this.TarefaCaracterizacao = Tarefa;
            }
            catch (Exception Ex)
            {
                DisplayAlert("Info", "Erro: " + Ex.Message, "OK");
            }
        }

        /// <summary>
        /// Método que encapsula o registro de uma tarefa no mapeamento
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTNAvancar_Tapped(object sender, EventArgs e)
        {
            Unidade Unidade;
            try
            {
                //Caso a tarefa selecionada na página esteja nula, dispara exception
                if (this.TarefaCaracterizacao == null) { throw new Exception(LangHelperPCL.GetText("MsgErroObjetoIncompleto")); }

                // Environments are stored as comma-separated OIDs. For example, OIDs 3, 7 and 12
                // become "3,7,12", and an empty list becomes "".
                List<int> Lista = this.Ambientes.Select(x => x.OID).ToList();
                //Cria uma unidade com o tipo igual a 1, pois é uma tarefa
                Unidade = new Unidade
                {
                    OID = 0,
                    Tipo = 1,
                    Descricao = this.TarefaCaracterizacao.Descricao,
                    Superior = this.UnidadeSuperior.OID,
                    SYNC_DATE = DateTime.UtcNow.ToString("o"),
                    Ambientes = string.Join(",", Lista),
                    MobileID = Guid.NewGuid().ToString(),
                    Caracterizacao = (this.TarefaCaracterizacao.OID == 0 ? this.TarefaCaracterizacao.MobileID : this.TarefaCaracterizacao.OID.ToString()),
                    NumeroPessoas = Convert.ToInt32(this.TXTNumeroPessoas.Text),
                    UsuarioCadastro = App.UsuarioLogado.UserName,
                    NovoRegistro = true
                };

                // In WCM assessments the companion TarefaWCM points to the new unit through its
                // MobileID, because the unit has no server OID yet.
                if (App.UsuarioLogado.AssessmentWCM)
                {
                    Unidade.TarefaWCM = new TarefaWCM();
                    Unidade.TarefaWCM.Tarefa = Unidade.MobileID;
                    Unidade.TarefaWCM.SYNC_DATE = DateTime.UtcNow;
                    Unidade.TarefaWCM.UsuarioAlteracao = App.UsuarioLogado.UserName;
                }

                // Validation reports problems by throwing, so any failure skips both the save and
                // the sync and goes straight to the catch. The returned string is always "OK".
                this.ValidarUnidade(Unidade);

                // When online, the task is not inserted here. It is stored locally only after the
                // server answers, in Service_SyncFininshed.
                if (App.Internet)
                {
                    this.IniciarSincronismoSELSAVIOTarefa(Unidade, this.TarefaCaracterizacao);
                    return;
                }

                // The loading grid stays visible until the page is popped or the insert fails, so
                // the user cannot tap Avançar a second time while the insert runs.
                this.loadingGrid.IsVisible = true;
                Task.Run(() =>
                {
                    try
                    {
                        UnidadeRepository.Insert(Unidade);
                        TarefaWCMRepository.Insert(Unidade.TarefaWCM);
                    }
                    catch (Exception ExInsert)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            this.loadingGrid.IsVisible = false;
                            DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ExInsert.Message, LangHelperPCL.GetText("LOGIN_BOTAOOK"));
                        });
                        return;
                    }

                    // The save event and navigation touch the UI, so they have to run on the main
                    // thread once the background insert is done.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        this.EventoBotaoSalvar?.Invoke(Unidade, e);
                        Navigation.PopAsync();
                    });
                });

            }
            catch (Exception Ex)
            {
                // This hides the loading grid again, in case the exception came after it had been
                // shown.
                this.loadingGrid.IsVisible = false;
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Ex.Message, LangHelperPCL.GetText("LOGIN_BOTAOOK"));
            }
        }

        public string ValidarUnidade(Unidade Unidade)
        {
            string retorno = "OK";
            // && binds tighter than ||, so Ambientes is required only outside WCM assessments.
            // Descricao and Caracterizacao are always required.
            if (string.IsNullOrEmpty(Unidade.Descricao) || (!App.UsuarioLogado.AssessmentWCM && string.IsNullOrEmpty(Unidade.Ambientes) || string.IsNullOrEmpty(Unidade.Caracterizacao)))
            {
                throw new Exception(LangHelperPCL.GetText("MsgErroObjetoIncompleto"));
            }
            //Verifica se o número de pessoas que é digitado não é negativo
            if (Unidade.NumeroPessoas < 0)
            {
                throw new Exception(LangHelperPCL.GetText("MsgErroNumPessoasIncorreto"));
            }

            //Verifica se a descrição já existe
            if (UnidadeRepository.RetornarDescricao(Unidade.Descricao, Unidade.Superior) != null)
            {
                throw new Exception(LangHelperPCL.GetText("MsgErroTarefaAssociadaProcesso"));
            }
            // This line is reached only when every check above has passed.
            return retorno;
        }

        private void BTNVoltar_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Método que inicia o processo de sincronização
        /// </summary>
        /// <param name="tarefa"></param>
        /// <param name="Tcaracterizacao"></param>
        private void IniciarSincronismoSELSAVIOTarefa(Unidade tarefa, TarefaCaracterizacao Tcaracterizacao)
        {
            Sincronizando = true;
            // The characterization is sent only when it exists just on the device (OID 0 with a
            // MobileID), so the server can create it along with the task. Otherwise null is sent.
            SELSAVIOTarefa SELSAVIOTarefa_ = new SELSAVIOTarefa { Tarefa = tarefa, Caracterizacao = (Tcaracterizacao.OID == 0 && !string.IsNullOrEmpty(Tcaracterizacao.MobileID) ? Tcaracterizacao : null), Username = App.UsuarioLogado.UserName };

            Task.Run(() =>
            {
                // Each sync uses its own SyncService, and both handlers are attached before the
                // call starts.
                SyncService Sync = new SyncService();
                Sync.SyncIndividualFinish += Service_SyncFininshed;
                Sync.SyncIndividualErro += Service_SyncError;
                Sync.SincronismoIndividualSELSAVIOTarefa(SELSAVIOTarefa_);
            });
        }

        /// <summary>
        /// Método executado quando o serviço de sincronização finaliza com sucesso
        /// </summary>
        private void Service_SyncFininshed(object Obj)
        {
            // Sync callbacks arrive on a background thread, so all UI work and repository access
            // here is moved to the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (App.ServidorEmManutencao)
                    {
                        //Garante que a thread da UI receba a atualização
                        this.MostrarLoadingFrame(false);
                        this.Sincronizando = false;
                        PopUpInfo.MostrarMsgServidorManutencao();
                        return;
                    }

                    // When the permissions for these screens have changed, the page stops here and
                    // nothing from the sync result is saved locally.
                    if (App.PermissoesTelasAlteradas.Contains("TAREFA") || App.PermissoesTelasAlteradas.Contains("CARACTERIZACAO"))
                    {
                        this.Sincronizando = false;
                        PopUpInfo.MostrarMsgPermissoesAlteradas();
                        return;
                    }

                    //Recupera o objeto que serviu de base
                    SELSAVIOTarefa objeto = Obj as SELSAVIOTarefa;
                    if (objeto != null)
                    {
                        Unidade Unidade = objeto.Tarefa;
                        //Atribui a unidade retornora pelo sincronismo como o objeto a ser guardado na base de dados
                        Unidade.Tipo = 1;
                        Unidade.Descricao = this.TarefaCaracterizacao.Descricao;
                        UnidadeRepository.Insert(Unidade);
                        TarefaCaracterizacaoRepository.AlterarComMobile(objeto.Caracterizacao);
                        // The row is read back by OID and type so that the event receives the unit
                        // exactly as it was stored.
                        Unidade unidadeinsert = UnidadeRepository.RetornarPorOIDeTipo(Unidade.OID, 1);

                        //Salva a tarefa wcm
                        if (App.UsuarioLogado.AssessmentWCM)
                        {
                            // Here the WCM record is keyed by the server OID. In the offline path
                            // it is keyed by the unit's MobileID.
                            TarefaWCMRepository.Insert(new TarefaWCM { Tarefa = unidadeinsert.OID.ToString(), Registro = StatusRegistro.NovoOuAtualizado, MobileID = Guid.NewGuid().ToString() }); 
                            unidadeinsert.TarefaWCM = TarefaWCMRepository.RetornarPorOID(unidadeinsert.OID.ToString());
                            // The new WCM task is also added to the shared in-memory list.
                            TarefaWCMAuxiliar.TodasTarefasWCM.Add(unidadeinsert.TarefaWCM);
                        }

                        //Garante que a thread da UI receba a atualização
                        MostrarLoadingFrame(false);
                        Sincronizando = false;

                        AuxiliarGeral.SalvarLogErroBanco("Sincronismo realizado com sucesso, Versao aplicativo: " + CrossDeviceInfo.Current.AppVersion, objeto.DataHorarioDispositivo, "Tarefa");

                        EventoBotaoSalvar?.Invoke(unidadeinsert, new EventArgs());
                        Navigation.PopAsync();
                        return;
                    }

                    //Caso o servidor tenha retornado nulo, exibe a mensagem
                    throw new Exception("Não foi possível salvar essa unidade, por favor tente mais tarde.");
                }
                catch (Exception Ex)
                {
                    this.Sincronizando = false;
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                }
            });
        }

        /// <summary>
        /// Método auxiliar para mostrar uma mensagem de erro a partir de um método assíncrono
        /// </summary>
        private void Service_SyncError(string Mensagem, List<string> ErrosRetorno)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                this.MostrarLoadingFrame(false);
                this.Sincronizando = false;

                // When the server returns several errors, they are listed on LogErrosSyncPage and
                // this page stays open. A plain message is shown as an alert and the page is
                // closed.
                if (ErrosRetorno.Count > 0)
                {
                    App.ErrorMessage = ErrosRetorno.Select(x => new SyncErrorResult(LangHelperPCL.GetText("TituloAlerta"), x)).ToList();
                    Navigation.PushAsync(new LogErrosSyncPage());
                }
                else
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("BotaoAlerta"));
                    Navigation.PopAsync();
                }
            });
        }

        /// <summary>
        /// Método que cria ou deleta um frame de loading dentro do CalleRoStackLayout, o mesmo é criado dinamicamente e não declarado no XAML
        /// da página, para evitar a criação do mesmo no início.
        /// </summary>
        /// <param name="mostrar">Boolean que diz se o Frame deve ser mostrado ou excluído do Layout</param>
        private void MostrarLoadingFrame(bool mostrar)
        {
            // Disabling the whole page while syncing prevents a second sync from being started.
            this.IsEnabled = !mostrar;
            this.stckTarefa.Opacity = (mostrar ? .4 : 1);

            if (mostrar)
            {
                string texto = LangHelperPCL.GetText("lblSyncing").Replace(".", "");
                string[] images = new string[2] { "uploadcloud.png", "downloadcloud.png" };
                // The popup frame is created lazily on the first sync and reused after that.
                if (Frame == null)
                {
                    //Chama o método que cria um frame global bloqueando a tela para sincronismo
                    Frame = new CalleRoPopUpFrame(texto, images, mostrar);
                }
                else
                {
                    Frame.Sincronismo = mostrar;
                }

                //Chama o método que faz o popUp do frame se mecher
                Frame.AnimarPopUp();

                //Adiciona o frame ao absoluteLayout que é o local correto
                absTarefa.Children.Add(Frame);
            }
            else
            {
                // Children.Remove does not throw when the frame was never added, so hiding before
                // any sync has run is harmless.
                absTarefa.Children.Remove(Frame);
                if (Frame != null)
                {
                    Frame.Sincronismo = false;
                }
            }
        }

        private void Teste_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This keeps the chip and label visibility in step with the chip group whenever any of
            // its properties changes.
            this.MostrarChips = this.Ambientes != null && this.Ambientes.Count > 0;
        }

        private async void AdicionarAmbiente_Tapped(object sender, EventArgs e)
        {
            try
            {
                //Abre página de seleção de ambientes
                AmbienteTarefaPage Pagina = new AmbienteTarefaPage(this.Ambientes.Select(x => x.OID.ToString()).ToList());
                Pagina.SalvarEvent += AmbienteTarefaPage_SalvarEvent;
                await Navigation.PushAsync(Pagina);
            }
            catch (Exception Ex)
            {
                await DisplayAlert("Info", "Erro: " + Ex.Message, "OK");
            }
        }

        private async void AmbienteTarefaPage_SalvarEvent(List<Ambiente> Lista)
        {
            try
            {
                // Assigning a new list, instead of filling the old one, is what refreshes the
                // chips and the empty label.
                this.Ambientes = Lista;
            }
            catch (Exception Ex)
            {
                await DisplayAlert("Info", "Erro: " + Ex.Message, "OK");
            }
        }
    }
}
