/*
 * Hosts a three-tab editor for a LOTO record tied to a machine. The tabs pgLOTO, pgBloqueios and
 * pgObservacoes work on the record held in the static LOTOSAuxiliar.LOTOAtual, which the
 * constructors fill before the tabs are configured. On save, the record and its blocks are stamped
 * and then either stored locally or sent through SyncService on a background thread. When sending,
 * a pending LOTO with status ComLitigio goes first, and the thread waits on the
 * SincronizandoLOTORenovado flag that the sync event handlers reset. The Sincronizando property
 * drives the busy popup on every tab, and ModoEdicao, derived from whether the record was printed,
 * decides whether the toolbar actions and connectivity indicator appear.
 */
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using Xamarin.Forms;
using Callero.Service;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Pages.LOTOPages
{
    public partial class tabpgPai : TabbedPage
    {
        /// <summary>
        /// Backing field for Sincronizando; written only through the property so the tabs' popups
        /// stay in step with it.
        /// </summary>
        bool Sincronizando_;
        public Boolean Editando { get; set; }
        /// <summary>
        /// Setting this shows (true) or hides (false) the popup on each of the three tabs; code
        /// running off the UI thread goes through Device.BeginInvokeOnMainThread before assigning
        /// it.
        /// </summary>
        public Boolean Sincronizando { 
            get { return Sincronizando_; } 
            set{
                Sincronizando_ = value;
                pgLOTO.MostrarPopUp(value);
                pgBloqueios.MostrarPopUp(value);
                pgObservacoes.MostrarPopUp(value);                
            } 
        }

        /// <summary>
        /// Created only in edit mode by ConfigurarInternet; it stays null for a printed LOTO.
        /// </summary>
        public ToolbarItem btnConectividade { get; set; }
        public bool ModoEdicao { get; set; }
        /// <summary>
        /// Set true when a pending ComLitigio LOTO is sent ahead of the current one; the background
        /// sync thread spins until a SyncService event handler sets it back to false.
        /// </summary>
        public bool SincronizandoLOTORenovado { get; set; }

        /// <summary>
        /// Opens an existing LOTO. Impresso = 1 makes Convert.ToBoolean return true, so ModoEdicao
        /// = false and the page is read-only; Impresso = 0 gives ModoEdicao = true.
        /// </summary>
        public tabpgPai(Maquina maquinaatual, LOTO Loto)
        {
            try
            {
                LOTOSAuxiliar.MaquinaAtual = maquinaatual;
                LOTOSAuxiliar.LOTOAtual = Loto;
                // Reuses the stored MobileID so repeated saves update the same record; only an
                // empty one gets a fresh GUID.
                LOTOSAuxiliar.LOTOAtual.MobileID = string.IsNullOrEmpty(LOTOSAuxiliar.LOTOAtual.MobileID) ? Guid.NewGuid().ToString() : LOTOSAuxiliar.LOTOAtual.MobileID;
                LOTOSAuxiliar.LOTOAtual.SYNC_DATE = DateTime.UtcNow;
                LOTOSAuxiliar.LOTOAtual.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                // Must be set before Configinicial and ConfigurarInternet, which read it to drop
                // the toolbar items and to skip the connectivity button.
                ModoEdicao = !Convert.ToBoolean(Loto.Impresso);
                InitializeComponent();
                Configinicial();
                Editando = true;
                ConfigurarInternet();
                // The tabs get the mode before ConfigInicial so they set themselves up as editable
                // or read-only.
                pgLOTO.ModoEdicao = ModoEdicao;
                pgBloqueios.ModoEdicao = ModoEdicao;
                pgObservacoes.ModoEdicao = ModoEdicao;
                pgLOTO.ConfigInicial();
                pgBloqueios.ConfigInicial();
                pgObservacoes.ConfigInicial();
                // Only this constructor loads saved observations, because a newly created LOTO has
                // none.
                PopularTela();


            }
            catch (Exception ex)
            {
                // Any failure during setup is reported in an alert, and the page may be left
                // partly configured.
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Starts a new LOTO for the machine, taking process data from LOTOSAuxiliar.ProcessoAtual
        /// and the user from App.UsuarioLogado; if either is null, the initializer throws and the
        /// catch below shows the alert.
        /// </summary>
        public tabpgPai(Maquina maquinaatual)
        {
            try
            {
                // A record created here is always editable, matching Impresso = 0 below.
                ModoEdicao = true;
                LOTOSAuxiliar.MaquinaAtual = maquinaatual;
                LOTOSAuxiliar.LOTOAtual = new LOTO
                {
                    Maquina = maquinaatual.OID,
                    MaquinaDescricao = maquinaatual.Descricao,
                    UsuarioEmissao = App.UsuarioLogado.UserName,
                    Processo = LOTOSAuxiliar.ProcessoAtual.Descricao,
                    OIDProcesso = LOTOSAuxiliar.ProcessoAtual.OID,
                    Hierarquia = LOTOSAuxiliar.ProcessoAtual._Hierarquia,
                    MobileID = Guid.NewGuid().ToString(),
                    SYNC_DATE = DateTime.UtcNow,
                    StatusRegistro = StatusRegistro.NovoOuAtualizado,
                    Impresso = 0,
                };
                InitializeComponent();
                Configinicial();
                ConfigurarInternet();
                pgLOTO.ModoEdicao = ModoEdicao;
                pgBloqueios.ModoEdicao = ModoEdicao;
                pgObservacoes.ModoEdicao = ModoEdicao;
                pgLOTO.ConfigInicial();
                pgBloqueios.ConfigInicial();
                pgObservacoes.ConfigInicial();
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Sets the localized tab titles; in read-only mode it removes every toolbar item declared
        /// in the XAML, so no save action is offered.
        /// </summary>
        public void Configinicial()
        {
            try
            {
                pgLOTO.Title = LangHelperPCL.GetText("TXTLOTO");
                pgBloqueios.Title = LangHelperPCL.GetText("TXTBloqueios");
                pgObservacoes.Title = LangHelperPCL.GetText("TXTObservacoes");
                if (!ModoEdicao)
                {                    
                    this.ToolbarItems.Clear();
                }
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }


        private void ConfigurarInternet()
        {
            try
            {
                // Read-only pages get no connectivity button and no subscription to
                // App.InternetAlteradaStatus.
                if (!ModoEdicao) return;
                btnConectividade = new ToolbarItem();
                btnConectividade.Clicked += imgConectividade_Clicked;
                btnConectividade.Priority = 1;

                App.InternetAlteradaStatus += App_InternetAlteradaStatus;
                this.ToolbarItems.Add(btnConectividade);
                // Calls the handler once with the current state so the icon is correct before the
                // first change event arrives.
                App_InternetAlteradaStatus(App.Internet);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void PopularTela()
        {
            try
            {
                // The LOTO stores its observations as one string; SplitOpcoesLOTO turns it into
                // the list the observations tab edits, and Save_Clicked joins the list back with
                // ConcatenarOpcoesLOTO.
                pgObservacoes.Observacoes = LOTOSAuxiliar.SplitOpcoesLOTO(LOTOSAuxiliar.LOTOAtual.Observacoes);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gathers the edits from the three tabs into LOTOSAuxiliar.LOTOAtual and its blocks, then
        /// saves online when App.Internet is true and locally otherwise.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                LOTOSAuxiliar.LOTOAtual.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                // Saving puts the LOTO back in status EmAberto whatever its earlier status was.
                LOTOSAuxiliar.LOTOAtual.Status = StatusLOTO.EmAberto;
                LOTOSAuxiliar.LOTOAtual.Observacoes = LOTOSAuxiliar.ConcatenarOpcoesLOTO(pgObservacoes.Observacoes);
                // Keeps the earlier photo upload when the general tab holds no new photo.
                if (pgLOTO.FotoGeral != null)
                    LOTOSAuxiliar.LOTOAtual.UploadFotoGeral = pgLOTO.FotoGeral;
              
                LOTOSAuxiliar.LOTOAtual.Observacoes = LOTOSAuxiliar.ConcatenarOpcoesLOTO(pgObservacoes.Observacoes);

                // Deleted blocks are saved together with the current ones so their removal also
                // reaches storage; the deleted ones come first in the list.
                var BloqueiosSave = new List<BloqueioLOTO>();
                BloqueiosSave.AddRange(pgBloqueios.BloqueiosDeletados);
                BloqueiosSave.AddRange(pgBloqueios.Bloqueios);


                // Ensures the parent has a MobileID before each block copies it into MobileIDLOTO.
                if (string.IsNullOrEmpty(LOTOSAuxiliar.LOTOAtual.MobileID))
                    LOTOSAuxiliar.LOTOAtual.MobileID = Guid.NewGuid().ToString();
                BloqueiosSave.ForEach(x =>
                {
                    x.MobileIDLOTO = LOTOSAuxiliar.LOTOAtual.MobileID;
                    x.LOTO = LOTOSAuxiliar.LOTOAtual.OID;
                    x.SYNC_DATE = DateTime.UtcNow;
                    x.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                    // Keeps each block's existing MobileID so its stored row is updated; only
                    // blocks without one get a new GUID.
                    x.MobileID = string.IsNullOrEmpty(x.MobileID) ? Guid.NewGuid().ToString() : x.MobileID;

                });


                if (App.Internet)
                {
                    // Shows the popup on all tabs; the sync event handlers or the error paths hide
                    // it again.
                    Sincronizando = true;
                    // Runs the sync off the UI thread because SalvarAlteraçõesMaquinaOnline blocks
                    // while it waits on SincronizandoLOTORenovado.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        try { 
                            SalvarAlteraçõesMaquinaOnline(BloqueiosSave);


                        }
                        catch (Exception Erro)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Erro.Message, LangHelperPCL.GetText("BotaoAlerta")); Sincronizando = false;
                            });
                        }
                    });

                    // The online save ends here; the update message is sent later by
                    // SS_SyncIndividualFinish once the server reply arrives.
                    return;
                }

                SalvarAlteraçõesMaquinaOffline(BloqueiosSave);

                // Tells listeners that machine and LOTO data changed so they reload.
                MessagingCenter.Send(App.Mensageira, "Maquinas&LOTOSAtualizados");



            }
            catch (Exception ex)
            {
                // Any failure while gathering the data shows an alert and hides the popup.
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                Sincronizando = false;
            }
        }

        /// <summary>
        /// Writes the LOTO and its blocks to local storage as NovoOuAtualizado so a later sync
        /// picks them up, then clears the current LOTO and reloads the LOTOSAuxiliar data.
        /// </summary>
        void SalvarAlteraçõesMaquinaOffline(List<BloqueioLOTO> BloqueiosSalvar)
        {
            try
            {

                LOTORepository.AtualizarOuDeletar(new List<LOTO> { LOTOSAuxiliar.LOTOAtual }, StatusRegistro.NovoOuAtualizado);
                LOTOBloqueioRepository.AtualizarOuDeletar(BloqueiosSalvar, StatusRegistro.NovoOuAtualizado);
                LOTOSAuxiliar.LOTOAtual = null;
                LOTOSAuxiliar.AtualizarDados();
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                LOTOSAuxiliar.AtualizarDados(); //em caso de erro, recarrego todos os dados, para o caso de estar sem as respostas dos LOTO
            }
        }

        /// <summary>
        /// Runs on a background thread. Builds a MapaLOTO for the current LOTO and its blocks,
        /// first sends any stored pending LOTO with status ComLitigio, waits for that reply, and
        /// then sends the current one.
        /// </summary>
        void SalvarAlteraçõesMaquinaOnline(List<BloqueioLOTO> BloqueiosSalvar)
        {
            try
            {
                SyncService Sync = new SyncService();
                Sync.SyncIndividualFinish += SS_SyncIndividualFinish;
                Sync.SyncIndividualErro += SS_SyncIndividualErro;
                var MapaLOTO = new MapaLOTO();
                MapaLOTO.LOTO = LOTOSAuxiliar.LOTOAtual;
                // The status and timestamp are set on the shared LOTOAtual object itself, since
                // MapaLOTO.LOTO refers to it.
                MapaLOTO.LOTO.Status = StatusLOTO.EmAberto;
                MapaLOTO.LOTO.SYNC_DATE = DateTime.UtcNow;
                MapaLOTO.Bloqueios = BloqueiosSalvar;
                MapaLOTO.Username = App.UsuarioLogado.UserName;


                // Picks the first stored LOTO still marked NovoOuAtualizado whose status is
                // ComLitigio, so at most one such record is sent per save.
                var LOTOAtual = LOTORepository.GetAllLotos().Where(x => x.StatusRegistro == StatusRegistro.NovoOuAtualizado && x.Status == StatusLOTO.ComLitigio).FirstOrDefault();
                if (LOTOAtual != null)
                {
                    // Set before the send so the wait below holds until SS_SyncIndividualFinish or
                    // SS_SyncIndividualErro resets it.
                    SincronizandoLOTORenovado = true;

                    var MapaLOTORenovado = new MapaLOTO()
                    {
                        DataHorarioDispositivo = DateTime.UtcNow,
                        LOTO = LOTOAtual,
                        Username = App.UsuarioLogado.UserName,
                    };
                    Sync.SincronismoIndividualLOTO(MapaLOTORenovado);
                }

                // Busy-waits on the flag and ends only once a handler sets it to false; when no
                // pending LOTO was found and the flag is false, it falls through at once.
                do
                {
                } while (SincronizandoLOTORenovado);


                // The reply comes through the same event handlers; SS_SyncIndividualFinish tells
                // this reply apart from the first one by its LOTO status.
                Sync.SincronismoIndividualLOTO(MapaLOTO);
            }
            catch (Exception ex)
            {
                // The alert and popup change run on the UI thread because this method runs on a
                // worker thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    Sincronizando = false;
                });
            }
        }

        /// <summary>
        /// Called by SyncService when a send fails. It releases the wait in
        /// SalvarAlteraçõesMaquinaOnline and hides the popup. It then opens LogErrosSyncPage
        /// listing the returned errors, or shows Mensagem in an alert when that list is empty.
        /// </summary>
        private void SS_SyncIndividualErro(string Mensagem, List<string> ErrosRetorno)
        {
            try
            {
                // Reset before marshalling so the waiting worker can go on at once; after a failed
                // ComLitigio send, the current LOTO is still sent.
                SincronizandoLOTORenovado = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Sincronizando = false;
                        if (ErrosRetorno.Count > 0)
                        {
                            // Each error text becomes a SyncErrorResult with the alert title,
                            // stored in App.ErrorMessage for LogErrosSyncPage to show.
                            App.ErrorMessage = ErrosRetorno.Select(x => new SyncErrorResult(LangHelperPCL.GetText("TituloAlerta"), x)).ToList();
                            Navigation.PushAsync(new LogErrosSyncPage());
                        }
                        else
                            DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("BotaoAlerta"));
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    }

                });

            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }

        }

        public bool Salvar { get; set; }
        /// <summary>
        /// Called by SyncService on success with the MapaLOTO that was sent. A reply whose LOTO has
        /// status ComLitigio belongs to the pending record sent first: it is stored and the wait is
        /// released, but the popup stays up because the current LOTO's send still follows.
        /// </summary>
        private void SS_SyncIndividualFinish(object Obj)
        {
            try
            {
                // If Obj is not a MapaLOTO, the cast gives null and the next line throws; the
                // catch below then releases the wait and hides the popup.
                MapaLOTO MapaLOTO = Obj as MapaLOTO;
                var RetornoOffline = MapaLOTO.LOTO.Status == StatusLOTO.ComLitigio;


                // Photo payloads are cleared before storing so the local rows marked Processado do
                // not keep the uploaded images.
                MapaLOTO.LOTO.UploadFotoGeral = null;
                if (MapaLOTO.Bloqueios != null)
                    MapaLOTO.Bloqueios.ForEach(x =>
                    {
                        x.UploadImagem1 = null;
                        x.UploadImagem2 = null;
                    });

                // Marking the records Processado means they are no longer picked up as pending by
                // the ComLitigio lookup, which filters on NovoOuAtualizado.
                LOTORepository.AtualizarOuDeletar(new List<LOTO> { MapaLOTO.LOTO }, StatusRegistro.Processado);
                LOTOBloqueioRepository.AtualizarOuDeletar(MapaLOTO.Bloqueios, StatusRegistro.Processado);

                SincronizandoLOTORenovado = false;
                if (RetornoOffline)
                    return;

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Sincronizando = false;
                        // Sends the same update message as the offline path does.
                        MessagingCenter.Send(App.Mensageira, "Maquinas&LOTOSAtualizados");
                    }
                    catch (Exception ex)
                    {
                        DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    }

                });

            }
            catch (Exception ex)
            {
                // Also released on failure so the waiting worker thread does not keep spinning.
                SincronizandoLOTORenovado = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    Sincronizando = false;
                });
            }

        }

        /// <summary>
        /// Swaps the connectivity icon: true shows connection_on.png and false shows
        /// connection_off.png. Errors here are logged rather than shown.
        /// </summary>
        private void App_InternetAlteradaStatus(bool Status)
        {
            try
            {
                if (Status)
                    btnConectividade.IconImageSource = "connection_on.png";
                else
                    btnConectividade.IconImageSource = "connection_off.png";
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: App_InternetAlteradaStatus");
            }
        }

        /// <summary>
        /// Tells the user the current connectivity state, read from App.Internet, in a localized
        /// alert.
        /// </summary>
        private void imgConectividade_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (App.Internet)
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("InternetON"), LangHelperPCL.GetText("BotaoAlerta"));
                else
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("InternetOFF"), LangHelperPCL.GetText("BotaoAlerta"));
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "DetalheMapeamentoPage: imgConectividade_Clicked");
            }

        }

    }
}
