/*
 * Shows the list of machine LOTO results handed in by the caller and lets the user open, view or
 * renew a machine's LOTO. The list sits in MaquinasLoto, whose setter raises a property change so
 * that bindings redraw. The buttons find their machine by reading the button's ClassId as a
 * machine OID, look it up in LOTOSAuxiliar's shared collections and push a tabpgPai page. A
 * renewal copies the current LOTO into a new pending record on a worker thread, saves both
 * records, reloads LOTOSAuxiliar and then refreshes the list on the main thread. A message
 * subscription and the sync handlers reload the list after outside changes.
 */
namespace CalleRo.PCL.Pages.LOTOPages {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using CalleRo.PCL;
    using CalleRo;
    using CalleRo.PCL.Pages.TESTES;
    using System.Collections.Generic;

    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MaquinasPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Backing store for MaquinasLoto; null until the constructor assigns the caller's list.
        /// </summary>
        private System.Collections.Generic.List<CalleRo.Domain.Entidades.LOTOS.ResultadoMaquinaLOTO> MaquinasLoto_;
        
        /// <summary>
        /// Localized label text looked up by key on every read, so each binding gets the current
        /// language's text.
        /// </summary>
        public string preenchidoemText
        {
            get {
                return CalleRo.PCL.Langs.LangHelperPCL.GetText("TXTpreenchidoem");
            }
        }
        
        public string porText
        {
            get {
                return CalleRo.PCL.Langs.LangHelperPCL.GetText("TXTpor");
            }
        }
        
        /// <summary>
        /// The setter raises the change even when the same list instance is assigned again, which
        /// forces a redraw of the bound items.
        /// </summary>
        public System.Collections.Generic.List<CalleRo.Domain.Entidades.LOTOS.ResultadoMaquinaLOTO> MaquinasLoto
        {
            get {
                return this.MaquinasLoto_;
            }
            set {
                this.MaquinasLoto_ = value;
                OnPropertyChanged("MaquinasLoto");
            }
        }
        
        public MaquinasPage(List<CalleRo.Domain.Entidades.LOTOS.ResultadoMaquinaLOTO> Resultado)
        {
            
            try
            {
                this.InitializeComponent();
                ConfigInicial();
                // Assigned after ConfigInicial, so if InitializeComponent throws, the list stays
                // null and only the alert is shown.
                this.MaquinasLoto = Resultado;                
            }
            catch (Exception e)
            {
                this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), e.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void ConfigInicial()
        {
            try
            {                
                lblHierarquia.Text = Auxiliar.LOTOSAuxiliar.HierarquiaLotoAtual;
                // The subscriber key is App.Mensageira, not this page, so this removes any handler
                // left by an earlier MaquinasPage instance and leaves only the newest page's
                // handler active.
                MessagingCenter.Unsubscribe<Mensageira>(App.Mensageira, "Maquinas&LOTOSAtualizados");

                MessagingCenter.Subscribe<Mensageira>(App.Mensageira, "Maquinas&LOTOSAtualizados", msg =>
                {
                    try
                    {
                        Auxiliar.LOTOSAuxiliar.AtualizarDados();
                        // Reloads by the current machine's Unidade, whereas AtualizarLista reloads
                        // by ProcessoAtual.OID; both values go to the same lookup.
                        this.MaquinasLoto = Auxiliar.LOTOSAuxiliar.RetornarResultadoMaquinaLotos(Auxiliar.LOTOSAuxiliar.MaquinaAtual.Unidade);
                        // Pops whatever page is on top, which returns the user here after the
                        // update message arrives.
                        Navigation.PopAsync();
                    }
                    catch (Exception e)
                    {
                        this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), e.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
                    }
                });
            }
            catch (Exception e)
            {
                this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), e.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        public void AtualizarLista()
        {
            try
            {                
                // Replacing the property, instead of changing the list in place, is what triggers
                // the property change for the bindings.
                MaquinasLoto = Auxiliar.LOTOSAuxiliar.RetornarResultadoMaquinaLotos(Auxiliar.LOTOSAuxiliar.ProcessoAtual.OID);                          
            }
            catch (Exception e)
            {
                this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), e.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }

        }

        void CriarMap_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The button's ClassId holds a machine OID; Convert.ToInt32 turns a null ClassId
                // into 0 and a non-numeric one into a FormatException. If no machine matches,
                // FirstOrDefault gives null and that null is passed on.
                Domain.Entidades.LOTOS.Maquina MaquinaclicadaDoLoto = Auxiliar.LOTOSAuxiliar.TodasMaquinasLOTO.Where(x => x.OID == Convert.ToInt32((sender as CalleRoButton).ClassId)).FirstOrDefault();
                Navigation.PushAsync(new tabpgPai(MaquinaclicadaDoLoto));
            }
            catch (Exception ex)
            {
                this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), ex.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }

        }

        void VisualizarMap_Clicked(object sender, EventArgs e)
        {
            try
            {
                Domain.Entidades.LOTOS.Maquina MaquinaclicadaDoLoto = Auxiliar.LOTOSAuxiliar.TodasMaquinasLOTO.Where(x => x.OID == Convert.ToInt32((sender as CalleRoButton).ClassId)).FirstOrDefault();
                // Takes the first LOTO whose Maquina equals the machine OID; a null machine throws
                // here, and the catch below shows the message.
                Domain.Entidades.LOTOS.LOTO lotoDeVisualizacao = Auxiliar.LOTOSAuxiliar.TodosLotos.Where(x => x.Maquina == MaquinaclicadaDoLoto.OID).FirstOrDefault();
                Navigation.PushAsync(new tabpgPai(MaquinaclicadaDoLoto, lotoDeVisualizacao));
            }
            catch (Exception ex)
            {
                this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), ex.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }

        }

        async void RenovarMap_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The Task.Delay that follows gives the UI a moment to draw LoadingGrid before the
                // lookups and the background work begin.
                LoadingGrid.IsVisible = true;
                await Task.Delay(200);

                Domain.Entidades.LOTOS.Maquina MaquinaclicadaDoLoto = Auxiliar.LOTOSAuxiliar.TodasMaquinasLOTO.Where(x => x.OID == Convert.ToInt32((sender as CalleRoButton).ClassId)).FirstOrDefault();
                // If the machine has no LOTO, lotoselecionado is null and the first field copy in
                // the worker throws, which the inner catch reports.
                Domain.Entidades.LOTOS.LOTO lotoselecionado = Auxiliar.LOTOSAuxiliar.TodosLotos.Where(x => x.Maquina == MaquinaclicadaDoLoto.OID).FirstOrDefault();

                await Task.Run(() =>
                {
                    try
                    {
                        // The new LOTO starts as Pendente with a fresh MobileID, a reset Impresso
                        // flag and SYNC_DATE now, and copies the document, machine, hierarchy,
                        // process, notes and photo fields from the selected LOTO.
                        Domain.Entidades.LOTOS.LOTO novoloto = new Domain.Entidades.LOTOS.LOTO();
                        novoloto.Status = Domain.Enums.StatusLOTO.Pendente;
                        novoloto.SYNC_DATE = DateTime.UtcNow;
                        novoloto.MobileID = Guid.NewGuid().ToString();
                        novoloto.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                        novoloto.RegistroDocumento = lotoselecionado.RegistroDocumento;
                        novoloto.Codigo = lotoselecionado.Codigo;
                        novoloto.Maquina = lotoselecionado.Maquina;
                        novoloto.UsuarioEmissao = lotoselecionado.UsuarioEmissao;
                        novoloto.Hierarquia = lotoselecionado.Hierarquia;
                        novoloto.Processo = lotoselecionado.Processo;
                        novoloto.Impresso = 0;
                        novoloto.MaquinaDescricao = lotoselecionado.MaquinaDescricao;
                        novoloto.DataEmissao = lotoselecionado.DataEmissao;
                        novoloto.Observacoes = lotoselecionado.Observacoes;
                        novoloto.URLFotoGeral = lotoselecionado.URLFotoGeral;
                        novoloto.UploadFotoGeral = lotoselecionado.UploadFotoGeral;

                        // Passes the new MobileID together with the old LOTO's OID and MobileID to
                        // the repository, before either record is saved.
                        Banco.Repositorios.LOTOQuerys.LOTORepository.RenovarBloqueios(novoloto.MobileID, lotoselecionado.OID, lotoselecionado.MobileID);

                        // If the photo has a URL but no uploaded data, the image is downloaded
                        // here; .Result blocks this worker thread until the download ends.
                        if (!string.IsNullOrEmpty(novoloto.URLFotoGeral) && novoloto.UploadFotoGeral == null)
                        {
                            novoloto.UploadFotoGeral = CalleRo.PCL.Auxiliar.ImagemAuxiliar.BaixarImagem(novoloto.URLFotoGeral).Result;
                        }

                        Banco.Repositorios.LOTOQuerys.LOTORepository.AtualizarOuDeletar(new List<Domain.Entidades.LOTOS.LOTO>() { novoloto }, Domain.Enums.StatusRegistro.NovoOuAtualizado);

                        // The old record is saved as Renovado only after the new one is stored, so
                        // a failure while saving the new record leaves the old one unchanged.
                        lotoselecionado.Status = Domain.Enums.StatusLOTO.Renovado;
                        lotoselecionado.SYNC_DATE = DateTime.UtcNow;
                        lotoselecionado.StatusRegistro = Domain.Enums.StatusRegistro.NovoOuAtualizado;
                        Banco.Repositorios.LOTOQuerys.LOTORepository.AtualizarOuDeletar(new List<Domain.Entidades.LOTOS.LOTO>() { lotoselecionado }, Domain.Enums.StatusRegistro.NovoOuAtualizado);

                        // Reloads the shared collections so that AtualizarLista and later button
                        // lookups see both saved records.
                        Auxiliar.LOTOSAuxiliar.AtualizarDados();
                        // List refresh, navigation and LoadingGrid changes touch the UI, so they
                        // are sent back to the main thread from the worker.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            AtualizarLista();
                            Navigation.PushAsync(new tabpgPai(MaquinaclicadaDoLoto, novoloto));
                            LoadingGrid.IsVisible = false;
                        });
                    }
                    catch (Exception Erro)
                    {
                        // The error path also runs on the main thread and hides LoadingGrid, so
                        // the overlay is not left showing after a failure.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), Erro.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
                            LoadingGrid.IsVisible = false;
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches errors from before the worker starts, such as a bad ClassId or a missing
                // machine; in that case LoadingGrid stays visible.
                await this.DisplayAlert(CalleRo.PCL.Langs.LangHelperPCL.GetText("TituloAlerta"), ex.Message, CalleRo.PCL.Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void Handle_OnError()
        {
        }

        private void Handle_StartSyncEvent()
        {
        }

        private void Handle_SyncFininshed()
        {
            // The whole sync completion runs on the main thread because it changes App state,
            // shows pop-ups and refreshes the list.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                //Sincroniza dados possivelmente atualizados da unidade
                Auxiliar.LOTOSAuxiliar.AtualizarDados();
                // Clears the app-wide syncing flag once the reload is done.
                App.Sincronizando = false;

                // Only one outcome runs: a maintenance notice first, then changed screen
                // permissions, and the list is refreshed only when neither applies.
                if (App.ServidorEmManutencao)
                {
                    PopUpInfo.MostrarMsgServidorManutencao();
                }
                else if (App.PermissoesTelasAlteradas.Count > 0)
                {
                    PopUpInfo.MostrarMsgPermissoesAlteradas();
                }
                else
                {
                    AtualizarLista();
                }
            });
        }

        private void Handle_TapBotaoInfo()
        {
            // Opens the sync error log page on top of this page.
            LogErrosSyncPage pgLogErrosSyncPage = new LogErrosSyncPage();
            this.Navigation.PushAsync(pgLogErrosSyncPage);
        }
	}
}
