/*
 * Shows and edits the ordered list of lockout records (BloqueioLOTO) for the LOTO and machine held
 * in LOTOSAuxiliar. ConfigInicial loads the list from LOTOBloqueioRepository and subscribes to
 * "BloqueiosEditados" messages. Through those messages BloqueioPage sends back a new or edited
 * record, which replaces its match in the list or is appended to it. Every change (load, message,
 * move up, move down, delete) builds a new list, assigns it to Bloqueios and runs ReordenarLista,
 * which renumbers Sequencia, rebuilds the per-energy identifications and reassigns the list.
 * Deleted records leave the visible list but are kept, flagged, in BloqueiosDeletados.
 * ConfigInicial has to run before any handler, since Bloqueios and BloqueiosDeletados stay null
 * until then.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.LOTOPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabBloqueios : ContentPage
    {
        private List<BloqueioLOTO> Bloqueios_;
        /// <summary>
        /// The setter raises the change notification on every assignment, even of the same
        /// reference; this page assigns a fresh list after each change rather than changing the
        /// bound list in place.
        /// </summary>
        public List<BloqueioLOTO> Bloqueios
        {
            get { return Bloqueios_; }
            set { Bloqueios_ = value; OnPropertyChanged("Bloqueios"); }
        }
        public List<BloqueioLOTO> BloqueiosLOTO { get; set; }
        /// <summary>
        /// Holds records removed by Excluir_Clicked, flagged with GCRecord "999", after they leave
        /// Bloqueios; ConfigInicial creates it empty.
        /// </summary>
        public List<BloqueioLOTO> BloqueiosDeletados { get; set; }

        private bool ModoEdicao_;
        /// <summary>
        /// When false, ViewCell_BindingContextChanged strips each cell's context actions, so a
        /// row's menu items are offered only while this is true.
        /// </summary>
        public bool ModoEdicao
        {
            get { return ModoEdicao_; }
            set { ModoEdicao_ = value; OnPropertyChanged("ModoEdicao"); }
        }
        /// <summary>
        /// Only the hierarchy label is filled here; the rest of the screen waits for ConfigInicial,
        /// which reads LOTOSAuxiliar.MaquinaAtual and LOTOAtual.
        /// </summary>
        public TabBloqueios()
        {
            InitializeComponent();
            lblHierarquia.Text = LOTOSAuxiliar.HierarquiaLotoAtual;
        }
        public void ConfigInicial()
        {
            BloqueiosLOTO = new List<BloqueioLOTO>();
            lblNomeMaquina.Text = LOTOSAuxiliar.MaquinaAtual.Descricao;
            lblAtivoMaquina.Text = LOTOSAuxiliar.MaquinaAtual.Ativo;
            BloqueiosDeletados = new List<BloqueioLOTO>();
            // 1 - Recuperar os Bloqueios da lista
            Bloqueios = new List<BloqueioLOTO>();
            // Records are fetched by the current LOTO's OID and MobileID and sorted by their
            // stored Sequencia, so ReordenarLista then renumbers them 1..n in that order, closing
            // any gaps.
            Bloqueios = LOTOBloqueioRepository.RetornarLOTOsBloqueioLOTO(LOTOSAuxiliar.LOTOAtual.OID, LOTOSAuxiliar.LOTOAtual.MobileID)
                .OrderBy(x => x.Sequencia).ToList();
            ReordenarLista();
            // Unsubscribing first keeps repeated ConfigInicial calls from registering the handler
            // more than once, which would run it, PopAsync included, once per registration.
            MessagingCenter.Unsubscribe<Mensageira, BloqueioLOTO>(App.Mensageira, "BloqueiosEditados");
            MessagingCenter.Subscribe<Mensageira, BloqueioLOTO>(App.Mensageira, "BloqueiosEditados", (msg, Bloqueio) =>
            {
                try
                {
                    // && binds tighter than ||, so a row matches when both records have the same
                    // positive OID, or the same non-empty MobileID; an incoming record with OID 0
                    // can match only by MobileID.
                    var bloqueio_ = Bloqueios.Where(x => x.OID > 0 && x.OID == Bloqueio.OID || !string.IsNullOrEmpty(x.MobileID) && x.MobileID == Bloqueio.MobileID).FirstOrDefault();
                    var Lista = new List<BloqueioLOTO>();
                    Lista.AddRange(Bloqueios);
                    // No match means a new record, appended at the end, so ReordenarLista gives it
                    // the last Sequencia.
                    if (bloqueio_ == null)
                        Lista.Add(Bloqueio);
                    else
                    {
                        int ind = Lista.IndexOf(bloqueio_);
                        Lista[ind] = Bloqueio;
                    }
                    Bloqueios = new List<BloqueioLOTO>();
                    Bloqueios = Lista;
                    ReordenarLista();
                    // Closes the page that sent the message; an exception anywhere in this handler
                    // is swallowed by the empty catch.
                    Navigation.PopAsync();
                }
                catch (Exception)
                {
                }

            });
        }

        private void btnNovoBloqueio_Clicado(object sender, EventArgs e)
        {
            // The editor gets a copy of the list, so adding or removing entries there does not
            // change Bloqueios; results come back only through the "BloqueiosEditados" message.
            List<BloqueioLOTO> lisTemp = new List<BloqueioLOTO>();
            lisTemp.AddRange(Bloqueios);
            Navigation.PushAsync(new BloqueioPage(lisTemp));
        }

        private void lvBloqueios_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            List<BloqueioLOTO> lisTemp = new List<BloqueioLOTO>();
            lisTemp.AddRange(Bloqueios);
            BloqueioLOTO bloqueioSelecionado = (BloqueioLOTO)e.Item;

            // The editor works on a new BloqueioLOTO built from the tapped row, marked
            // NovoOuAtualizado with a fresh UTC SYNC_DATE and GCRecord cleared; the row in
            // Bloqueios stays as it is until the message handler replaces it by OID or MobileID.
            BloqueioPage paginaBloqueio = new BloqueioPage(new BloqueioLOTO()
            {
                OID = bloqueioSelecionado.OID,
                Locais = bloqueioSelecionado.Locais,
                Metodos = bloqueioSelecionado.Metodos,
                Energia = bloqueioSelecionado.Energia,
                EnergiaCorFundo = bloqueioSelecionado.EnergiaCorFundo,
                EnergiaCorTexto = bloqueioSelecionado.EnergiaCorTexto,
                EnergiaDescricao = bloqueioSelecionado.EnergiaDescricao,
                MobileID = bloqueioSelecionado.MobileID,
                MobileIDLOTO = bloqueioSelecionado.MobileIDLOTO,
                Identificacao = bloqueioSelecionado.Identificacao,
                LOTO = bloqueioSelecionado.LOTO,
                URLImagem1 = bloqueioSelecionado.URLImagem1,
                URLImagem2 = bloqueioSelecionado.URLImagem2,
                Sequencia = bloqueioSelecionado.Sequencia,
                SYNC_DATE = DateTime.UtcNow,
                StatusRegistro = StatusRegistro.NovoOuAtualizado,
                UploadImagem1 = bloqueioSelecionado.UploadImagem1,
                UploadImagem2 = bloqueioSelecionado.UploadImagem2,
                GCRecord = null
            }, lisTemp);
            paginaBloqueio.EventRetornar += Page_EventRetornar;
            Navigation.PushAsync(paginaBloqueio);
        }
        private void Page_EventRetornar()
        {
            var bloqueiosAtuais = Bloqueios;
        }
        /// <summary>
        /// Order matters: sequences are renumbered from list position before identifications are
        /// rebuilt, and the final copy is assigned through the setter so bindings receive a new
        /// list instance.
        /// </summary>
        private void ReordenarLista()
        {
            ReordenarSequenciasBloqueios();
            ReorganizarIdentificaçõesLista();
            var bloqueiosTemp = new List<BloqueioLOTO>();
            bloqueiosTemp.AddRange(Bloqueios);
            Bloqueios = bloqueiosTemp;
        }

        private void ReordenarSequenciasBloqueios()
        {
            //Reordena os índices
            foreach (BloqueioLOTO Bloqueio in Bloqueios)
            {
                // Sequencia becomes the 1-based position: a three-item list gets 1, 2 and 3.
                Bloqueio.Sequencia = Bloqueios.IndexOf(Bloqueio) + 1;
            }

            // Every record, moved or not, is marked NovoOuAtualizado after any reorder.
            Bloqueios.ForEach(x => { x.StatusRegistro = StatusRegistro.NovoOuAtualizado; });
        }

        private void ReorganizarIdentificaçõesLista()
        {
            try
            {
                var listaTemp = new List<EnergiaBloqueios>();
                // Groups records by energy, taking those whose Energia equals the energy's OID;
                // records matching no energy in TodasEnergiasLOTO keep their current Identificacao
                // and colours.
                foreach (EnergiaLOTO energia in LOTOSAuxiliar.TodasEnergiasLOTO)
                {
                    EnergiaBloqueios bloqueioTemp = new EnergiaBloqueios()
                    {
                        Energia = energia,
                        BloqueiosEnergiaAtual = Bloqueios.Where(x => x.Energia == energia.OID).ToList()
                    };
                    //Recolocar na lista das Cores corretas (para quando o Sincronismo alterar o servidor)
                    bloqueioTemp.BloqueiosEnergiaAtual.ForEach(x => x.EnergiaCorFundo = x.EnergiaCorFundo == null ? energia.CorFundo : x.EnergiaCorFundo);
                    // Colours already set on a record are kept; only null ones are taken from the
                    // energy.
                    bloqueioTemp.BloqueiosEnergiaAtual.ForEach(x => x.EnergiaCorTexto = x.EnergiaCorTexto == null ? energia.CorTexto : x.EnergiaCorTexto);

                    listaTemp.Add(bloqueioTemp);
                }
                //Faz apenas energias com bloqueios
                foreach (EnergiaBloqueios energiaBloqueios in listaTemp.Where(x => x.BloqueiosEnergiaAtual.Count() > 0).ToList())
                {
                    // Numbering follows each record's position within Bloqueios: the first
                    // character of the energy's Descricao plus a 1-based counter per energy, so
                    // two records of an energy described "Elétrica" become E1 and E2; an empty
                    // Descricao makes the indexer throw, which the alert below reports.
                    energiaBloqueios.BloqueiosEnergiaAtual.OrderBy(x => x.Identificacao);
                    //2 - Organizá-los pela ordem das energias, e alterar as identificações
                    for (int i = 0; i < energiaBloqueios.BloqueiosEnergiaAtual.Count(); i++)
                    {
                        //Concatena a inicial da Energia com a numeração do Bloqueio
                        energiaBloqueios.BloqueiosEnergiaAtual[i].Identificacao = $"{energiaBloqueios.Energia.Descricao[0].ToString()}{i + 1}";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown as an alert; records handled before it keep their new
                // values.
                DisplayAlert(Langs.LangHelperPCL.GetText("TituloAlerta"), ex.Message, Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Pairs one energy with its records, used only while identifications are rebuilt.
        /// </summary>
        private class EnergiaBloqueios
        {
            public EnergiaLOTO Energia { get; set; }
            public List<BloqueioLOTO> BloqueiosEnergiaAtual { get; set; }
        }

        private void MoverCima__Clicked(object sender, EventArgs e)
        {
            try
            {
                // index is -1 when no row matches; index - 1 then throws, and the empty catch
                // leaves the list unchanged.
                var index = RetornarindexBloqueioSelecionado((MenuItem)sender);
                // The first row cannot move up.
                if (index == 0)
                {
                    return;
                }
                List<BloqueioLOTO> tempLista = new List<BloqueioLOTO>();
                tempLista.AddRange(Bloqueios);
                //Cria objeto que irá para a nova posição
                BloqueioLOTO tempBloqueio = tempLista[index - 1];
                //Substitui pela proxima posição
                tempLista[index - 1] = tempLista[index];
                //Substitui o objeto pela outra posição da lista
                tempLista[index] = tempBloqueio;
                // The swap is made on a copy and assigned back, then renumbered: moving the row at
                // index 2 up swaps it with index 1, giving it Sequencia 2 and the other row 3.
                Bloqueios = tempLista;
                ReordenarLista();
            }
            catch (Exception)
            {

            }
        }

        private void MoverBaixo_Clicked(object sender, EventArgs e)
        {
            try
            {
                var index = RetornarindexBloqueioSelecionado((MenuItem)sender);
                // The last row cannot move down.
                if (index == Bloqueios.Count() - 1)
                {
                    return;
                }
                if (Bloqueios.Count() == index + 1)
                {
                    return;
                }
                List<BloqueioLOTO> tempLista = new List<BloqueioLOTO>();
                tempLista.AddRange(Bloqueios);
                //Cria objeto que irá para a nova posição
                BloqueioLOTO tempBloqueio = tempLista[index + 1];
                //Substitui pela proxima posição
                tempLista[index + 1] = tempLista[index];
                //Substitui o objeto pela outra posição da lista
                tempLista[index] = tempBloqueio;
                Bloqueios = tempLista;
                ReordenarLista();
            }
            catch (Exception)
            {

            }
        }

        private void Excluir_Clicked(object sender, EventArgs e)
        {
            try
            {
                // With index -1 the list indexer below throws and the alert shows the message.
                var index = RetornarindexBloqueioSelecionado((MenuItem)sender);

                List<BloqueioLOTO> tempLista = new List<BloqueioLOTO>();
                tempLista.AddRange(Bloqueios);
                //Marca o bloqueio como excluído
                var bloqueioDeletado = tempLista[index];
                // The removed record object itself is flagged with a new UTC SYNC_DATE,
                // NovoOuAtualizado and GCRecord "999", and stays in BloqueiosDeletados after it
                // leaves the list.
                bloqueioDeletado.SYNC_DATE = DateTime.UtcNow;
                bloqueioDeletado.StatusRegistro = StatusRegistro.NovoOuAtualizado;
                bloqueioDeletado.GCRecord = "999";
                BloqueiosDeletados.Add(bloqueioDeletado);
                tempLista.Remove(tempLista[index]);
                Bloqueios = new List<BloqueioLOTO>();
                Bloqueios = tempLista;
                // The remaining rows are renumbered, so deleting the second of three leaves
                // Sequencia 1 and 2.
                ReordenarLista();
            }
            catch (Exception ex)
            {
                DisplayAlert(Langs.LangHelperPCL.GetText("TituloAlerta"), ex.Message, Langs.LangHelperPCL.GetText("BotaoAlerta"));
            }

        }

        /// <summary>
        /// Finds the row a menu item belongs to, with CommandParameter holding the OID and ClassId
        /// the MobileID, and returns its position in Bloqueios, or -1 when nothing matches.
        /// </summary>
        private int RetornarindexBloqueioSelecionado(MenuItem menuitem)
        {

            // A null item throws; callers cast sender first, so a sender that is not a MenuItem
            // already fails at the cast.
            if (menuitem != null)
            {
                //Recupera o bloqueio correspondente ao item de menu clicado
                var OIDSelecionado = Convert.ToInt32(menuitem.CommandParameter);
                var MobIDSelecionado = menuitem.ClassId;
                // OID 0 marks a record without a server id, which is looked up by MobileID
                // instead; Convert.ToInt32 also yields 0 for a null parameter.
                var bloqSelecionado = OIDSelecionado == 0 ? Bloqueios.Where(x => x.MobileID == MobIDSelecionado).FirstOrDefault() : Bloqueios.Where(x => x.OID == OIDSelecionado).FirstOrDefault();
                return Bloqueios.IndexOf(bloqSelecionado);
            }
            else
                throw new Exception("Nao foi possivel encontrar a unidade selecionada. Favor tente mais tarde");
        }

        public void MostrarPopUp(bool mostrar)
        {
            if (mostrar)
            {
                // The container is cleared before a frame is added, so repeated calls to show it
                // never stack frames.
                stackPopUpFrame.Children.Clear();

                // The localized syncing text is used with every period removed.
                string Texto = Langs.LangHelperPCL.GetText("lblSyncing").Replace(".", "");
                //Add first status label
                CalleRoPopUpFrame rfChave = new CalleRoPopUpFrame(Texto, new string[2] { "uploadcloud.png", "downloadcloud.png" }, true)
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                rfChave.AnimarPopUp();
                stackPopUpFrame.Children.Add(rfChave);
                stackPopUpFrame.IsVisible = true;
                return;
            }
            stackPopUpFrame.IsVisible = false;
            stackPopUpFrame.Children.Clear();
        }

        private void ViewCell_BindingContextChanged(object sender, EventArgs e)
        {
            // Calls the page's own base handler and checks the page's BindingContext, not the
            // cell's.
            base.OnBindingContextChanged();
            if (BindingContext == null)
                return;
            if (ModoEdicao)
                return;
            ViewCell vc = (ViewCell)sender;
            // Outside edit mode the cell loses its context actions, so they appear only if
            // ModoEdicao is true at the moment the cell is bound.
            vc.ContextActions.Clear();
        }
    }

}
