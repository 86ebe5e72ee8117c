/*
 * Shows the WCM risk rows of one unit in LvRiscos and lets the user switch each row's
 * applicability and set its probability and severity for the Antes and Depois evaluations. The
 * values come either straight from a risk-matrix band or from weighted category variables,
 * depending on App.UsuarioLogado.AssessmentWCMOpcoes. ContruirTela loads the rows on a worker
 * thread and binds them on the main thread. Click handlers set LabelRisco and push a picker page,
 * and that page's selection callback writes the chosen band into the row and calls
 * RealizarCalculoRisco, which multiplies the weights and looks up the risk band. Rows and
 * VariaveisCategoria hold the unsaved state until callers collect it through
 * RetornarDadosModificados and RetornarVariaveisAssessmentParaSalvar.
 */
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using CalleRo.PCL;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using CalleRo.PCL.Controls;
using CalleRo.Domain.Enums;
using Xamarin.Forms;
using CalleRo.PCL.EvenArgs;
using System.Threading.Tasks;
using System;
using System.ComponentModel;
using CalleRo.Domain;
using Xamarin.Forms.Xaml;
using CalleRo.Domain.Entidades.AssessmentWCM.Grids;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.PCL.Banco.Repositorios.SELSAVIOQuerys;

namespace CalleRo.PCL.Pages.TabsWCM
{
    public partial class WCMRiscosPage : ContentPage
    {
        /// <summary>
        /// Backing field for wcmAssesments, filled by ContruirTela with the rows of the current
        /// unit.
        /// </summary>
        List<GridRiscoWCM> _wcmAssesments;
        /// <summary>
        /// Backing field for LockControls.
        /// </summary>
        private bool LockControls_;

        /// <summary>
        /// Risk variables loaded in the constructor, each with its option list attached.
        /// </summary>
        public List<VariavelRisco> ListaVariaveis { get; set; }

        /// <summary>
        /// Every ViewCell that raised OnBindingContextChanged, in the order the cells were bound.
        /// </summary>
        List<ViewCell> ViewCells { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged only when the whole list is replaced. Adding rows or
        /// editing a row raises nothing here, which is why the handlers reassign
        /// LvRiscos.ItemsSource after a change.
        /// </summary>
        public List<GridRiscoWCM> wcmAssesments
        {
            get
            {
                return _wcmAssesments;
            }
            set
            {
                _wcmAssesments = value;
                OnPropertyChanged("wcmAssesments");
            }
        }

        /// <summary>
        /// Pending category-variable choices and deletions for all rows. Each entry's Assessment is
        /// either a row's OIDWCM as text or its MobileID. The ...ItemSelecionado callbacks and
        /// DeleterarAssessmentsOpcoes add entries, Switch_Tapped blanks them, and
        /// RetornarVariaveisAssessmentParaSalvar maps all of them for saving.
        /// </summary>
        public List<VariavelCategoria> VariaveisCategoria { get; set; }

        public List<WCMVariavelAssessment> VariaveisAssessment { get; set; }

        /// <summary>
        /// Set by Probabilidade_Click or Severidade_Click. Its ClassId holds the row's OIDPerigo
        /// and its Tipo selects Antes or Depois. The selection callbacks read it later, so it
        /// always reflects the label clicked last.
        /// </summary>
        public CalleRoLabelBorder LabelRisco { get; set; } // Qual Label esta tentando alterar os dados
        /// <summary>
        /// Matrix bands with Metodo 3, loaded once. Each band has a Tipo (probability, severity or
        /// risk), an Inicio–Fim range, a Peso, colors, a Descricao and a Criterio, and every band
        /// lookup on this page searches only this subset.
        /// </summary>
        public List<MatrizRisco> ListaMatrizRisco { get; set; }
        /// <summary>
        /// Set inside ContruirTela's worker task, so it stays unset until that task runs.
        /// </summary>
        private Unidade Unidade { get; set; }

        /// <summary>
        /// The logged-in user's permission entry for the "WCMASSESSMENT" screen, or null when the
        /// user has none; OnBindingContextChanged reads it to decide whether cells stay enabled.
        /// </summary>
        private Permissao Permissao { get; set; }

        /// <summary>
        /// Raises PropertyChanged so bindings in the XAML follow the lock state set by
        /// LockUnlockControls.
        /// </summary>
        public bool LockControls
        {
            get
            {
                return LockControls_;
            }
            set
            {
                LockControls_ = value;
                OnPropertyChanged("LockControls");
            }
        }

        /// <summary>
        /// Loads all reference data synchronously while the page is built. InitializeComponent has
        /// to run first because the last step, LockUnlockControls, touches LvRiscos.
        /// </summary>
        public WCMRiscosPage()
        {
            InitializeComponent();
            ViewCells = new List<ViewCell>();
            VariaveisCategoria = new List<VariavelCategoria>();
            // FirstOrDefault yields null when the user has no entry for this screen, and
            // OnBindingContextChanged treats that as having no edit rights.
            Permissao = App.UsuarioLogado.Permissoes.Where(x => x.Tela == "WCMASSESSMENT").FirstOrDefault();
            ListaMatrizRisco = MatrizRiscoRepository.Get().Where(x => x.Metodo == 3).ToList();
            ListaVariaveis = VariavelRiscoWCMRepository.RetornarVariavelRiscoAssessment();
            // Attaches to each variable the options returned for its OIDVariavelRisco.
            ListaVariaveis.ToList().ForEach(x =>
            {
                x.ListaOpcaoVariavelRisco = OpcaoVariavelRiscoRepository.RetornarOpcaoPorCategoria(x.OIDVariavelRisco).ToList();
            });
            OpcaoVariavelRiscoRepository.Get();
            // An empty title here leaves the back button of pages pushed from this one without
            // text.
            NavigationPage.SetBackButtonTitle(this, "");
            // The page starts locked: LockControls false and the list at 0.8 opacity.
            LockUnlockControls(false);
        }

        /// <summary>
        /// Replaces the row list with the unit's rows from the repository and binds it. When ID is
        /// greater than 0, the list scrolls to the row whose OIDWCMAssessment equals ID; an ID of 0
        /// or less skips scrolling.
        /// </summary>
        public void ContruirTela(Unidade objeto, int ID)
        {
            Task.Run(() =>
            {
                Unidade = objeto;
                var Result = WCMAssessmentQueryRepository.RetornarGriRiscoWCM(Unidade.OID, Unidade.MobileID);
                // Assigning through the property raises PropertyChanged from the worker thread,
                // before the list is bound on the main thread.
                wcmAssesments = new List<GridRiscoWCM>();
                wcmAssesments.AddRange(Result);

                // ItemsSource and ScrollTo touch the view, so they are posted to the main thread
                // after the query finishes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LvRiscos.ItemsSource = wcmAssesments;
                    if (ID > 0)
                    {
                        var ItemEncontrado = wcmAssesments.Where(x => x.OIDWCMAssessment == ID).FirstOrDefault();
                        LvRiscos.ScrollTo(ItemEncontrado, ScrollToPosition.Center, true);
                    }
                });
            });
        }

        /// <summary>
        /// Deseleciona a SELECTED ITEM na Lista.
        /// </summary>
        private void LvRiscos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises ItemSelected again. The second event finds
            // SelectedItem already null and stops, so tapping a row never leaves it highlighted.
            if (LvRiscos.SelectedItem != null)
                LvRiscos.SelectedItem = null;
        }

        /// <summary>
        /// Flips applicability of the row whose OIDPerigo matches the tapped image's ClassId.
        /// Before the flip, pending category choices for that row are blanked. If it has none and
        /// is currently applicable, its stored options are queued for deletion. The row's values
        /// are then cleared, it is marked modified, and the list is rebound.
        /// </summary>
        private void Switch_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                // The overlay goes up on the UI thread before the background work and is hidden
                // again from the task once the tap is handled.
                loadingGrid.IsVisible = true;

                Task.Run(() =>
                {
                    var Switch = sender as CalleRoImage;

                    // Rows are matched by comparing ClassId with OIDPerigo as text.
                    var WCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == Switch.ClassId).FirstOrDefault();

                    // OIDWCM as text is the key that VariaveisCategoria entries carry. A row not
                    // yet saved on the server has OIDWCM 0, giving "0", which the filter below
                    // treats as having no server id.
                    var OIDWCMAssessment = WCMAssessment.OIDWCM.ToString();
                    var Mobile = WCMAssessment.MobileID;

                    if (WCMAssessment != null)
                    {
                        //se já existe variaveis de categorias para serem salvas, entao é apenas para deletar as variaveis.
                        if (VariaveisCategoria != null && VariaveisCategoria.Count > 0)
                        {
                            // An entry belongs to this row when it matches the server id, if that
                            // is not "0", or the MobileID, if that is not empty. For example,
                            // OIDWCM 15 matches entries with Assessment "15", while OIDWCM 0 with
                            // MobileID "abc" matches only "abc".
                            var Resultado = VariaveisCategoria.Where(x => (OIDWCMAssessment != "0" && x.Assessment == OIDWCMAssessment) || (!string.IsNullOrEmpty(Mobile) && x.Assessment == Mobile)).ToList();
                            if (Resultado != null && Resultado.Count > 0)
                            {
                                Resultado.ForEach(x =>
                                {
                                    // Entries are kept but blanked, so
                                    // RetornarVariaveisAssessmentParaSalvar still emits them with
                                    // Opcao 0 and OID 0.
                                    x.Opcao = null;
                                    x.OID = 0;
                                });
                            }
                            else if (WCMAssessment.Aplicavel)
                                DeleterarAssessmentsOpcoes(WCMAssessment.OIDWCM.ToString(), WCMAssessment.MobileID);
                        }
                        else if (WCMAssessment.Aplicavel)
                            DeleterarAssessmentsOpcoes(WCMAssessment.OIDWCM.ToString(), WCMAssessment.MobileID);

                        // The flip comes after the cleanup, so the cleanup branches see the state
                        // before the tap.
                        WCMAssessment.Aplicavel = !WCMAssessment.Aplicavel;
                        WCMAssessment.ImagemSwitch = WCMAssessment.Aplicavel ? "switchon.png" : "switchoff.png";

                        // All probability, severity and risk values are reset whichever way the
                        // switch moved, so a row switched on also starts blank.
                        DeletarAssessment(WCMAssessment);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // AtualizarRegistro scrolls LvRiscos and therefore runs inside the
                            // main-thread block. It also marks the row so that
                            // RetornarDadosModificados includes it.
                            AtualizarRegistro(WCMAssessment);
                            // Reassigning the same list would not count as a change, so
                            // ItemsSource is set to null first; the ListView then rebuilds its
                            // cells from the edited rows.
                            LvRiscos.ItemsSource = null;
                            LvRiscos.ItemsSource = wcmAssesments;
                        });
                    }
                    else if (!string.IsNullOrEmpty(Switch.ClassId))
                    {
                        throw new Exception("Nao foi possivel mudar esse assessment para " + (WCMAssessment.Aplicavel ? "aplicavel" : "nao aplicavel"));
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        loadingGrid.IsVisible = false;
                    });
                });
            }
            catch (Exception)
            {
                // Hides the overlay when an exception reaches this handler.
                loadingGrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns all six band groups (risk, probability and severity, each for Antes and Depois)
        /// and both totals to their unselected state. That state is OID 0, zero range and weight,
        /// grey background #dbdbdb, black text #000000 and empty description and criterion. These
        /// are the same defaults the selection code writes when no band is found. The row is not
        /// marked modified here; Switch_Tapped does that afterwards.
        /// </summary>
        public void DeletarAssessment(GridRiscoWCM A)
        {
            A.RiscoAntesOID = 0;
            A.RiscoAntesInicio = 0;
            A.RiscoAntesFim = 0;
            A.RiscoAntesPeso = 0;
            A.RiscoAntesCorFundo = "#dbdbdb";
            A.RiscoAntesCorTexto = "#000000";
            A.RiscoAntesDescricao = "";
            A.RiscoAntesCriterio = "";

            A.RiscoDepoisOID = 0;
            A.RiscoDepoisInicio = 0;
            A.RiscoDepoisFim = 0;
            A.RiscoDepoisPeso = 0;
            A.RiscoDepoisCorFundo = "#dbdbdb";
            A.RiscoDepoisCorTexto = "#000000";
            A.RiscoDepoisDescricao = "";
            A.RiscoDepoisCriterio = "";

            A.ProbabilidadeAntesOID = 0;
            A.ProbabilidadeAntesInicio = 0;
            A.ProbabilidadeAntesFim = 0;
            A.ProbabilidadeAntesPeso = 0;
            A.ProbabilidadeAntesCorFundo = "#dbdbdb";
            A.ProbabilidadeAntesCorTexto = "#000000";
            A.ProbabilidadeAntesDescricao = "";
            A.ProbabilidadeAntesCriterio = "";

            A.ProbabilidadeDepoisOID = 0;
            A.ProbabilidadeDepoisInicio = 0;
            A.ProbabilidadeDepoisFim = 0;
            A.ProbabilidadeDepoisPeso = 0;
            A.ProbabilidadeDepoisCorFundo = "#dbdbdb";
            A.ProbabilidadeDepoisCorTexto = "#000000";
            A.ProbabilidadeDepoisDescricao = "";
            A.ProbabilidadeDepoisCriterio = "";

            A.SeveridadeAntesOID = 0;
            A.SeveridadeAntesInicio = 0;
            A.SeveridadeAntesFim = 0;
            A.SeveridadeAntesPeso = 0;
            A.SeveridadeAntesCorFundo = "#dbdbdb";
            A.SeveridadeAntesCorTexto = "#000000";
            A.SeveridadeAntesDescricao = "";
            A.SeveridadeAntesCriterio = "";

            A.SeveridadeDepoisOID = 0;
            A.SeveridadeDepoisInicio = 0;
            A.SeveridadeDepoisFim = 0;
            A.SeveridadeDepoisPeso = 0;
            A.SeveridadeDepoisCorFundo = "#dbdbdb";
            A.SeveridadeDepoisCorTexto = "#000000";
            A.SeveridadeDepoisDescricao = "";
            A.SeveridadeDepoisCriterio = "";

            A.TotalAntes = 0;
            A.TotalDepois = 0;
        }

        /// <summary>
        /// Opens the probability picker for the clicked label. When AssessmentWCMOpcoes is false,
        /// the user picks a probability band directly in ComboListPage, handled by
        /// Probabilidade_ItemSelecionado. Otherwise the user picks category variables in
        /// ComboCategoriaPage, handled by ProbabilidadeVariave_ItemSelecionado. The overlay shown
        /// here is hidden by OnDisappearing once the picker covers this page.
        /// </summary>
        private void Probabilidade_Click(object sender, System.EventArgs e)
        {
            loadingGrid.IsVisible = true;
            Task.Run(() =>
            {
                // Re-queries the variables on each click, keeps the probability ones and wraps
                // each in a VariavelCategoria that has no option, assessment or evaluation type
                // yet.
                var ListaVariaveisProb = VariavelRiscoWCMRepository.RetornarVariavelRiscoAssessment().Where(x => x.Tipo == (int)TipoVariavelRisco.Probabilidade).Select(Y => new VariavelCategoria { Variavel = Y }).ToList();
                // Stored on the page so the picker's callback, which gets only the selection, can
                // find the row and the Antes/Depois side.
                LabelRisco = sender as CalleRoLabelBorder;

                var AssessmentEscolhido = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

                if (!App.UsuarioLogado.AssessmentWCMOpcoes)
                {
                    var ListaMatrizRiscoProb = ListaMatrizRisco.Where(x => x.Tipo == (int)TipoVariavelRisco.Probabilidade);

                    // The picker is built on the worker thread; subscribing and pushing happen on
                    // the main thread.
                    var Page = new ComboListPage(ListaMatrizRiscoProb);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Page.ItemSelecionado += Probabilidade_ItemSelecionado;
                        Navigation.PushAsync(Page);
                        NavigationPage.SetBackButtonTitle(Page, "");
                    });
                }
                else if (ListaVariaveisProb != null && ListaVariaveisProb.Count > 0)
                {
                    // With no matching row, the keys become 0, "0" and "", so the filter below
                    // matches nothing and the list comes from the repository.
                    var OIDWCM = AssessmentEscolhido != null ? AssessmentEscolhido.OIDWCM : 0;
                    string OIDAssessmentString = AssessmentEscolhido != null ? AssessmentEscolhido.OIDWCM.ToString() : "0";
                    var MobileAssessment = AssessmentEscolhido != null ? AssessmentEscolhido.MobileID : "";

                    // Reuses unsaved choices for this row, the probability type and the label's
                    // Antes/Depois side, so reopening the picker shows what was picked earlier.
                    var CategoriaJaEscolhida = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x =>
                    ((OIDAssessmentString != "0" && x.Assessment == OIDAssessmentString) || (!string.IsNullOrEmpty(MobileAssessment) && x.Assessment == MobileAssessment))
                    && x.Variavel.Tipo == (int)TipoVariavelRisco.Probabilidade
                    && x.TipoAvaliacao == LabelRisco.Tipo).ToList()
                    : null;

                    // Without earlier choices, WCMRepository.RetornarCategoria builds the list for
                    // this row, type and side from the probability variables above.
                    var ListaVariaveisProbaSelecionada = CategoriaJaEscolhida != null && CategoriaJaEscolhida.Count > 0 ? CategoriaJaEscolhida : WCMRepository.RetornarCategoria(OIDWCM, MobileAssessment, (int)TipoVariavelRisco.Probabilidade, LabelRisco.Tipo, ListaVariaveisProb);

                    var page = new ComboCategoriaPage(ListaVariaveisProbaSelecionada);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.ItemSelecionado += ProbabilidadeVariave_ItemSelecionado;
                        Navigation.PushAsync(page);
                        NavigationPage.SetBackButtonTitle(page, "");
                    });
                }
            });
        }

        /// <summary>
        /// Receives the category choices made in ComboCategoriaPage. Lista[0] supplies the
        /// assessment, side and variable type used as the key, so the list must not be empty. A
        /// first choice for that key is appended to VariaveisCategoria. The summed option weights
        /// then pick a probability band, which is written to the Antes or Depois side of the row
        /// before recalculation.
        /// </summary>
        private void ProbabilidadeVariave_ItemSelecionado(List<VariavelCategoria> Lista)
        {
            var Variaves = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment && x.TipoAvaliacao == Lista[0].TipoAvaliacao && x.Variavel.Tipo == Lista[0].Variavel.Tipo).ToList() : null;
            if (Variaves != null && Variaves.Count > 0)
            {
                VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment).Join(Lista, a => a.Variavel.OID, b => b.Variavel.OID, (a, b) => new VariavelCategoria
                {
                    Variavel = a.Variavel,
                    Assessment = a.Assessment,
                    Opcao = b.Opcao,
                    TipoAvaliacao = a.TipoAvaliacao,
                    OIDAssesmentOpcao = a.OIDAssesmentOpcao,
                    MobileID = string.IsNullOrEmpty(a.MobileID) ? Guid.NewGuid().ToString() : a.MobileID,
                    OID = a.OID
                });
            }
            else
            {
                // Appending here is what lets Probabilidade_Click find these choices on the next
                // click and RetornarVariaveisAssessmentParaSalvar include them.
                this.VariaveisCategoria.AddRange(Lista);
            }

            // For example, options weighing 2 and 3 sum to 5 and pick the first probability band
            // with Inicio ≤ 5 ≤ Fim. No such band returns null, and the row gets the unselected
            // defaults.
            MatrizRisco Escolhido = RetornarMatrizRisco((int)TipoVariavelRisco.Probabilidade, Lista);

            // The row is found again through the label clicked last.
            var AssessmentEscolhido = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();
            if (AssessmentEscolhido != null)
            {
                if (LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {
                    AssessmentEscolhido.ProbabilidadeAntesOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.ProbabilidadeAntesInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.ProbabilidadeAntesFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.ProbabilidadeAntesPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.ProbabilidadeAntesCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.ProbabilidadeAntesCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.ProbabilidadeAntesDescricao = Escolhido != null ? Escolhido.Descricao : "";
                }
                else
                {
                    AssessmentEscolhido.ProbabilidadeDepoisOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.ProbabilidadeDepoisCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.ProbabilidadeDepoisDescricao = Escolhido != null ? Escolhido.Descricao : "";
                }
               
                // Recomputes both totals and risk bands, and marks the row modified through
                // AtualizarRegistro.
                RealizarCalculoRisco(AssessmentEscolhido);
            }

            // Rebinds so the cells show the new values.
            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }

        /// <summary>
        /// Handles a direct band pick from ComboListPage. If the selection is null or not a
        /// MatrizRisco, the cast gives null and the chosen side is reset to the unselected
        /// defaults. Otherwise all eight fields of that side, Criterio included, are copied from
        /// the band.
        /// </summary>
        private void Probabilidade_ItemSelecionado(object sender, ItemSelecionadoEventArgs e)
        {
            var Escolhido = e.ItemSelecionado as MatrizRisco;

            var AssessmentEscolhido = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();
            if (AssessmentEscolhido != null)
            {
                if (LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {
                    AssessmentEscolhido.ProbabilidadeAntesOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.ProbabilidadeAntesInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.ProbabilidadeAntesFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.ProbabilidadeAntesPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.ProbabilidadeAntesCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.ProbabilidadeAntesCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.ProbabilidadeAntesDescricao = Escolhido != null ? Escolhido.Descricao : "";
                    AssessmentEscolhido.ProbabilidadeAntesCriterio = Escolhido != null ? Escolhido.Criterio : "";
                }
                else
                {
                    AssessmentEscolhido.ProbabilidadeDepoisOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.ProbabilidadeDepoisCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.ProbabilidadeDepoisCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.ProbabilidadeDepoisDescricao = Escolhido != null ? Escolhido.Descricao : "";
                    AssessmentEscolhido.ProbabilidadeDepoisCriterio = Escolhido != null ? Escolhido.Criterio : "";
                }
                
                // The risk band depends on both probability and severity, so it is recomputed
                // after either changes.
                RealizarCalculoRisco(AssessmentEscolhido);
            }

            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }

        /// <summary>
        /// Works like Probabilidade_Click but for severity bands and severity variables, ending in
        /// Severidade_ItemSelecionado or SeveridadeVariave_ItemSelecionado.
        /// </summary>
        private void Severidade_Click(object sender, System.EventArgs e)
        {
            loadingGrid.IsVisible = true;
            Task.Run(() =>
            {
                var ListaVariaveisSev = VariavelRiscoWCMRepository.RetornarVariavelRiscoAssessment().Where(x => x.Tipo == (int)TipoVariavelRisco.Severidade).Select(Y => new VariavelCategoria { Variavel = Y }).ToList();

                LabelRisco = sender as CalleRoLabelBorder;
                var AssessmentEscolhido = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

                if (!App.UsuarioLogado.AssessmentWCMOpcoes)
                {
                    var ListaMatrizRiscoSev = ListaMatrizRisco.Where(x => x.Tipo == (int)TipoVariavelRisco.Severidade);

                    var Page = new ComboListPage(ListaMatrizRiscoSev);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Page.ItemSelecionado += Severidade_ItemSelecionado;
                        Navigation.PushAsync(Page);
                        NavigationPage.SetBackButtonTitle(Page, "");
                        // Sets the page as its own binding context after the picker is pushed.
                        this.BindingContext = this;
                    });
                }
                else if (ListaVariaveisSev != null && ListaVariaveisSev.Count > 0)
                {
                    // With no matching row these keys become 0, "" and "0", so no pending choice
                    // matches and the list comes from the repository.
                    var OIDWCM = AssessmentEscolhido != null ? AssessmentEscolhido.OIDWCM : 0;
                    var MobileAssessment = AssessmentEscolhido != null ? AssessmentEscolhido.MobileID : "";
                    string OIDAssessmentString = AssessmentEscolhido != null ? AssessmentEscolhido.OIDWCM.ToString() : "0";

                    // Same filter as in Probabilidade_Click, restricted to severity variables and
                    // the label's side.
                    var CategoriaJaEscolhida = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x =>
                       ((OIDAssessmentString != "0" && x.Assessment == OIDAssessmentString) || (!string.IsNullOrEmpty(MobileAssessment) && x.Assessment == MobileAssessment))
                    && x.Variavel.Tipo == (int)TipoVariavelRisco.Severidade
                    && x.TipoAvaliacao == LabelRisco.Tipo).ToList()
                    : null;

                    // Earlier unsaved choices take priority over the repository list.
                    var ListaVariaveisSevSelecionada = CategoriaJaEscolhida != null && CategoriaJaEscolhida.Count > 0 ? CategoriaJaEscolhida : WCMRepository.RetornarCategoria(OIDWCM, MobileAssessment, (int)TipoVariavelRisco.Severidade, LabelRisco.Tipo, ListaVariaveisSev);

                    var page = new ComboCategoriaPage(ListaVariaveisSevSelecionada);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.ItemSelecionado += SeveridadeVariave_ItemSelecionado;
                        Navigation.PushAsync(page);
                        NavigationPage.SetBackButtonTitle(page, "");
                    });
                }
            });
        }

        /// <summary>
        /// Works like ProbabilidadeVariave_ItemSelecionado for severity. The key comes from
        /// Lista[0], so the list must be non-empty. A first choice for the key is appended to
        /// VariaveisCategoria, and the summed weights choose the severity band written to the
        /// clicked side.
        /// </summary>
        private void SeveridadeVariave_ItemSelecionado(List<VariavelCategoria> Lista)
        {
            var Variaves = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment && x.TipoAvaliacao == Lista[0].TipoAvaliacao && x.Variavel.Tipo == Lista[0].Variavel.Tipo).ToList() : null;
            if (Variaves != null && Variaves.Count > 0)
            {
                VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment)
                .Join(Lista, a => a.Variavel.OID, b => b.Variavel.OID, (a, b) => new VariavelCategoria
                {
                    Variavel = a.Variavel,
                    Assessment = a.Assessment,
                    Opcao = b.Opcao,
                    TipoAvaliacao = b.TipoAvaliacao,
                    OIDAssesmentOpcao = b.OIDAssesmentOpcao,
                    MobileID = string.IsNullOrEmpty(a.MobileID) ? Guid.NewGuid().ToString() : b.MobileID,
                    OID = a.OID
                });
            }
            else
            {
                this.VariaveisCategoria.AddRange(Lista);
            }

            // Sums the Peso of every chosen option and takes the severity band whose range
            // contains the sum; null means no band and gives the defaults.
            MatrizRisco Escolhido = RetornarMatrizRisco((int)TipoVariavelRisco.Severidade, Lista);

            var AssessmentEscolhido = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();
            if (AssessmentEscolhido != null)
            {
                if (LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {
                    AssessmentEscolhido.SeveridadeAntesOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.SeveridadeAntesInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.SeveridadeAntesFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.SeveridadeAntesPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.SeveridadeAntesCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.SeveridadeAntesCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.SeveridadeAntesDescricao = Escolhido != null ? Escolhido.Descricao : "";
                    AssessmentEscolhido.SeveridadeAntesCriterio = Escolhido != null ? Escolhido.Criterio : "";
                }
                else
                {
                    AssessmentEscolhido.SeveridadeDepoisOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.SeveridadeDepoisInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.SeveridadeDepoisFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.SeveridadeDepoisPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.SeveridadeDepoisCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.SeveridadeDepoisCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.SeveridadeDepoisDescricao = Escolhido != null ? Escolhido.Descricao : "";
                    AssessmentEscolhido.SeveridadeDepoisCriterio = Escolhido != null ? Escolhido.Criterio : "";
                }
                
                // Recalculates, then marks the row modified; RealizarCalculoRisco already does the
                // same through AtualizarRegistro.
                RealizarCalculoRisco(AssessmentEscolhido);
                AssessmentEscolhido.Modificado = TipoModificado.Modificado;
            }

            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }

        /// <summary>
        /// Handles a direct severity band pick; a null or non-MatrizRisco selection resets the
        /// clicked side to the defaults.
        /// </summary>
        private void Severidade_ItemSelecionado(object sender, ItemSelecionadoEventArgs e)
        {
            var Escolhido = e.ItemSelecionado as MatrizRisco;

            var AssessmentEscolhido = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();
            if (AssessmentEscolhido != null)
            {
                if (LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {                   
                    AssessmentEscolhido.SeveridadeAntesOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.SeveridadeAntesInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.SeveridadeAntesFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.SeveridadeAntesPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.SeveridadeAntesCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.SeveridadeAntesCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.SeveridadeAntesDescricao = Escolhido != null ? Escolhido.Descricao : "";
                    AssessmentEscolhido.SeveridadeAntesCriterio = Escolhido != null ? Escolhido.Criterio : "";
                }
                else
                {
                    AssessmentEscolhido.SeveridadeDepoisOID = Escolhido != null ? Escolhido.OID : 0;
                    AssessmentEscolhido.SeveridadeDepoisInicio = Escolhido != null ? Escolhido.Inicio : 0;
                    AssessmentEscolhido.SeveridadeDepoisFim = Escolhido != null ? Escolhido.Fim : 0;
                    AssessmentEscolhido.SeveridadeDepoisPeso = Escolhido != null ? Escolhido.Peso : 0;
                    AssessmentEscolhido.SeveridadeDepoisCorFundo = Escolhido != null ? Escolhido.CorFundo : "#dbdbdb";
                    AssessmentEscolhido.SeveridadeDepoisCorTexto = Escolhido != null ? Escolhido.CorTexto : "#000000";
                    AssessmentEscolhido.SeveridadeDepoisDescricao = Escolhido != null ? Escolhido.Descricao : "";
                    AssessmentEscolhido.SeveridadeDepoisCriterio = Escolhido != null ? Escolhido.Criterio : "";
                }
                    
                // The recalculation updates totals and risk bands from the new severity weight.
                RealizarCalculoRisco(AssessmentEscolhido);
                AssessmentEscolhido.Modificado = TipoModificado.Modificado;
            }

            // Rebinding makes the changed row visible in the list.
            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }


        /// <summary>
        /// Sets each total to probability weight times severity weight. A risk band is looked up
        /// only when both OIDs of that side are above 0. For example, weights 3 and 4 give 12 and
        /// pick the first risk band with Inicio ≤ 12 ≤ Fim. If either side lacks a band, its risk
        /// fields get the defaults even though the total is still stored. Ends in
        /// AtualizarRegistro, which scrolls the list, so it must run on the main thread.
        /// </summary>
        public void RealizarCalculoRisco(GridRiscoWCM WCMAssessment)
        {
            // An unselected side has weight 0, so its product is 0.
            var ResultadoCalculoPesosAntes = WCMAssessment.ProbabilidadeAntesPeso * WCMAssessment.SeveridadeAntesPeso;
            var ResultadoCalculoPesosDepois = WCMAssessment.ProbabilidadeDepoisPeso * WCMAssessment.SeveridadeDepoisPeso;
            WCMAssessment.TotalAntes = ResultadoCalculoPesosAntes;
            WCMAssessment.TotalDepois = ResultadoCalculoPesosDepois;
            // FirstOrDefault takes the first band in list order when ranges overlap; no match
            // gives null and the default values below.
            var ResultadoAntes = (WCMAssessment.ProbabilidadeAntesOID > 0 && WCMAssessment.SeveridadeAntesOID > 0) ? ListaMatrizRisco.Where(x => x.Tipo == (int)TipoVariavelRisco.Risco && x.Inicio <= ResultadoCalculoPesosAntes && x.Fim >= ResultadoCalculoPesosAntes).FirstOrDefault() : null;
            var ResultadoDepois = (WCMAssessment.ProbabilidadeDepoisOID > 0 && WCMAssessment.SeveridadeDepoisOID > 0) ? ListaMatrizRisco.Where(x => x.Tipo == (int)TipoVariavelRisco.Risco && x.Inicio <= ResultadoCalculoPesosDepois && x.Fim >= ResultadoCalculoPesosDepois).FirstOrDefault() : null;

            WCMAssessment.RiscoAntesOID = ResultadoAntes != null ? ResultadoAntes.OID : 0;
            WCMAssessment.RiscoAntesInicio = ResultadoAntes != null ? ResultadoAntes.Inicio : 0;
            WCMAssessment.RiscoAntesFim = ResultadoAntes != null ? ResultadoAntes.Fim : 0;
            WCMAssessment.RiscoAntesPeso = ResultadoAntes != null ? ResultadoAntes.Peso : 0;
            WCMAssessment.RiscoAntesCorFundo = ResultadoAntes != null ? ResultadoAntes.CorFundo : "#dbdbdb";
            WCMAssessment.RiscoAntesCorTexto = ResultadoAntes != null ? ResultadoAntes.CorTexto : "#000000";
            WCMAssessment.RiscoAntesDescricao = ResultadoAntes != null ? ResultadoAntes.Descricao : "";
            WCMAssessment.RiscoAntesCriterio = ResultadoAntes != null ? ResultadoAntes.Criterio : "";

            WCMAssessment.RiscoDepoisOID = ResultadoDepois != null ? ResultadoDepois.OID : 0;
            WCMAssessment.RiscoDepoisInicio = ResultadoDepois != null ? ResultadoDepois.Inicio : 0;
            WCMAssessment.RiscoDepoisFim = ResultadoDepois != null ? ResultadoDepois.Fim : 0;
            WCMAssessment.RiscoDepoisPeso = ResultadoDepois != null ? ResultadoDepois.Peso : 0;
            WCMAssessment.RiscoDepoisCorFundo = ResultadoDepois != null ? ResultadoDepois.CorFundo : "#dbdbdb";
            WCMAssessment.RiscoDepoisCorTexto = ResultadoDepois != null ? ResultadoDepois.CorTexto : "#000000";
            WCMAssessment.RiscoDepoisDescricao = ResultadoDepois != null ? ResultadoDepois.Descricao : "";
            WCMAssessment.RiscoDepoisCriterio = ResultadoDepois != null ? ResultadoDepois.Criterio : "";

            // Each recalculation therefore also marks the row modified and scrolls to it.
            AtualizarRegistro(WCMAssessment);
        }

        /// <summary>
        /// Marks the row NovoOuAtualizado and Modificado, which is what RetornarDadosModificados
        /// filters on, and scrolls to it without animation. It touches LvRiscos, so callers must be
        /// on the main thread.
        /// </summary>
        public void AtualizarRegistro(GridRiscoWCM WCMAssessment)
        {
            WCMAssessment.Registro = CalleRo.Domain.Enums.StatusRegistro.NovoOuAtualizado;
            WCMAssessment.Modificado = TipoModificado.Modificado;

            LvRiscos.ScrollTo(WCMAssessment, ScrollToPosition.Center, false);
        }

        /// <summary>
        /// Only rows marked Modificado are returned. ValidarWCMs changes those rows in place before
        /// mapping them, so the list on screen changes too.
        /// </summary>
        public List<WCMAssessment> RetornarDadosModificados()
        {
            var Lista = wcmAssesments.Where(x => x.Modificado == TipoModificado.Modificado).ToList();
            return ValidarWCMs(Lista);
        }

        /// <summary>
        /// For each row, fills a missing probability or severity side with a copy of the other. For
        /// example, only ProbabilidadeDepoisOID 7 set gives ProbabilidadeAntesOID 7 as well. Both
        /// sides empty stay empty. Each row is then recalculated and mapped to a WCMAssessment
        /// entity.
        /// </summary>
        private List<WCMAssessment> ValidarWCMs(List<GridRiscoWCM> wcms)
        {
            foreach (var item in wcms)
            {
                // Antes is filled from Depois first. After that the Depois check can no longer
                // fire, because Antes is non-zero only if Depois was. The same holds for the
                // severity pair.
                if (item.ProbabilidadeAntesOID == 0 && item.ProbabilidadeDepoisOID != 0)
                {
                    item.ProbabilidadeAntesOID = item.ProbabilidadeDepoisOID;
                    item.ProbabilidadeAntesInicio = item.ProbabilidadeDepoisInicio;
                    item.ProbabilidadeAntesFim = item.ProbabilidadeDepoisFim;
                    item.ProbabilidadeAntesPeso = item.ProbabilidadeDepoisPeso;
                    item.ProbabilidadeAntesCorFundo = item.ProbabilidadeDepoisCorFundo;
                    item.ProbabilidadeAntesCorTexto = item.ProbabilidadeDepoisCorTexto;
                    item.ProbabilidadeAntesDescricao = item.ProbabilidadeDepoisDescricao;
                    item.ProbabilidadeAntesCriterio = item.ProbabilidadeDepoisCriterio;
                }

                if (item.ProbabilidadeDepoisOID == 0 && item.ProbabilidadeAntesOID != 0)
                {
                    item.ProbabilidadeDepoisOID = item.ProbabilidadeAntesOID;
                    item.ProbabilidadeDepoisInicio = item.ProbabilidadeAntesInicio;
                    item.ProbabilidadeDepoisFim = item.ProbabilidadeAntesFim;
                    item.ProbabilidadeDepoisPeso = item.ProbabilidadeAntesPeso;
                    item.ProbabilidadeDepoisCorFundo = item.ProbabilidadeAntesCorFundo;
                    item.ProbabilidadeDepoisCorTexto = item.ProbabilidadeAntesCorTexto;
                    item.ProbabilidadeDepoisDescricao = item.ProbabilidadeAntesDescricao;
                    item.ProbabilidadeDepoisCriterio = item.ProbabilidadeAntesCriterio;
                }

                if (item.SeveridadeAntesOID == 0 && item.SeveridadeDepoisOID != 0)
                {
                    item.SeveridadeAntesOID = item.SeveridadeDepoisOID;
                    item.SeveridadeAntesInicio = item.SeveridadeDepoisInicio;
                    item.SeveridadeAntesFim = item.SeveridadeDepoisFim;
                    item.SeveridadeAntesPeso = item.SeveridadeDepoisPeso;
                    item.SeveridadeAntesCorFundo = item.SeveridadeDepoisCorFundo;
                    item.SeveridadeAntesCorTexto = item.SeveridadeDepoisCorTexto;
                    item.SeveridadeAntesDescricao = item.SeveridadeDepoisDescricao;
                    item.SeveridadeAntesCriterio = item.SeveridadeDepoisCriterio;
                }

                if (item.SeveridadeDepoisOID == 0 && item.SeveridadeAntesOID != 0)
                {
                    item.SeveridadeDepoisOID = item.SeveridadeAntesOID;
                    item.SeveridadeDepoisInicio = item.SeveridadeAntesInicio;
                    item.SeveridadeDepoisFim = item.SeveridadeAntesFim;
                    item.SeveridadeDepoisPeso = item.SeveridadeAntesPeso;
                    item.SeveridadeDepoisCorFundo = item.SeveridadeAntesCorFundo;
                    item.SeveridadeDepoisCorTexto = item.SeveridadeAntesCorTexto;
                    item.SeveridadeDepoisDescricao = item.SeveridadeAntesDescricao;
                    item.SeveridadeDepoisCriterio = item.SeveridadeAntesCriterio;
                }

                // Copied weights can change the totals and risk bands, so they are recomputed.
                // This also calls AtualizarRegistro, which scrolls LvRiscos and so needs the main
                // thread.
                RealizarCalculoRisco(item);
            }

            // Only the band OIDs are carried over, not ranges, colors or texts. A row without a
            // MobileID gets a fresh GUID in the returned entity only; the row itself keeps the
            // empty MobileID.
            return wcms.Select(X => new WCMAssessment
            {
                Aplicavel = X.Aplicavel,
                ImagemSwitch = X.ImagemSwitch,
                MobileID = string.IsNullOrEmpty(X.MobileID) ? Guid.NewGuid().ToString() : X.MobileID,
                Modificado = X.Modificado,
                OID = X.OIDWCM,
                OIDWCMAssessment = X.OIDWCMAssessment,
                Perigo = X.OIDPerigo,
                ProbabilidadeAntes = X.ProbabilidadeAntesOID,
                ProbabilidadeDepois = X.ProbabilidadeDepoisOID,
                Registro = X.Registro,
                RiscoAntes = X.RiscoAntesOID,
                RiscoDepois = X.RiscoDepoisOID,
                SeveridadeAntes = X.SeveridadeAntesOID,
                SeveridadeDepois = X.SeveridadeDepoisOID,
                Tarefa = X.Tarefa
            }).ToList();
        }

        /// <summary>
        /// Runs on every property change of the StackLayout and sets opacity 1 when it is enabled
        /// and 0.5 when it is disabled.
        /// </summary>
        void stackMudarOpacidade(object sender, PropertyChangedEventArgs e)
        {
            StackLayout Stack = sender as StackLayout;
            if (Stack.IsEnabled)
                Stack.Opacity = 1;
            else
                Stack.Opacity = 0.5;
        }

        /// <summary>
        /// The parameter hides the VariaveisCategoria property, so this sums only the list passed
        /// in. It returns the band of the given Tipo whose Inicio–Fim range contains that sum, or
        /// null. Every entry must carry an Opcao, since its Peso is read directly.
        /// </summary>
        public MatrizRisco RetornarMatrizRisco(int Tipo, List<VariavelCategoria> VariaveisCategoria)
        {
            var Lista = ListaMatrizRisco.Where(x => x.Tipo == Tipo).ToList();
            // ToList never returns null, so this returns null only when no band of that Tipo
            // exists.
            if (Lista != null && Lista.Count > 0)
            {
                var TotalSoma = VariaveisCategoria.Select(x => x.Opcao.Peso).Sum();
                // For example, a sum of 7 with bands 1–4 and 5–9 picks the 5–9 band; a sum outside
                // every range gives null.
                var ItemEncontrado = Lista.Where(x => x.Inicio <= TotalSoma && x.Fim >= TotalSoma).FirstOrDefault();

                return ItemEncontrado;
            }

            return null;
        }

        /// <summary>
        /// Maps every pending entry, blanked and deletion entries included, to a
        /// WCMVariavelAssessment. An entry with no option gets Opcao 0, and exactly one of Antes
        /// and Depois is true. Each entry gets the current UTC time as SYNC_DATE. With nothing
        /// pending it returns null, not an empty list.
        /// </summary>
        public List<WCMVariavelAssessment> RetornarVariaveisAssessmentParaSalvar()
        {
            if (VariaveisCategoria != null && VariaveisCategoria.Count > 0)
            {
                return VariaveisCategoria.Select(x => new WCMVariavelAssessment
                {
                    OIDOpcao = x.OIDAssesmentOpcao,
                    Antes = x.TipoAvaliacao == TipoControleAntesDepois.Antes,
                    Depois = x.TipoAvaliacao == TipoControleAntesDepois.Depois,
                    Assessment = x.Assessment,
                    SYNC_DATE = DateTime.UtcNow,
                    Registro = CalleRo.Domain.Enums.StatusRegistro.NovoOuAtualizado,
                    Opcao = x.Opcao == null ? 0 : x.Opcao.OID,
                    OID = x.OID,
                    MobileID = string.IsNullOrEmpty(x.MobileID) ? Guid.NewGuid().ToString() : x.MobileID
                }).ToList();
            }

            return null;
        }

        /// <summary>
        /// Loads the stored option records of an assessment, by OID text and MobileID, and appends
        /// them to VariaveisCategoria with Opcao null. Their OID and MobileID are kept, so
        /// RetornarVariaveisAssessmentParaSalvar emits them again with Opcao 0. If the repository
        /// returns null, nothing is added.
        /// </summary>
        public void DeleterarAssessmentsOpcoes(string OIDAssessment, string Mobile)
        {
            var TodasOpcoesAssessment = WCMAssessmentOpcaoRepository.RetornarPorAssessment(OIDAssessment, Mobile);
            if (TodasOpcoesAssessment != null)
            {
                var Lista = TodasOpcoesAssessment.Select(x => new VariavelCategoria
                {
                    Assessment = x.Assessment,
                    MobileID = x.MobileID,
                    OIDAssesmentOpcao = x.OIDOpcao,
                    OID = x.OID,
                    //para essa opcao ser deletada, ela precisa ter ou o "antes" selecionado or "depois" selecionado.
                    TipoAvaliacao = (x.Antes) ? TipoControleAntesDepois.Antes : TipoControleAntesDepois.Depois,
                    Opcao = null
                }).ToList();

                // Appended, not replaced, so pending choices of other rows stay in the list.
                this.VariaveisCategoria.AddRange(Lista);
            }
        }

        /// <summary>
        /// Records each cell as its binding context changes. A cell is disabled when the user has
        /// no permission entry for this screen or the entry lacks both Criar and Editar.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            var Viewcell = (ViewCell)sender;
            ViewCells.Add(Viewcell);

            // For example, a user whose entry has Criar false and Editar false sees the rows but
            // cannot change them.
            if (Permissao == null ||
                (!Permissao.Criar &&
                !Permissao.Editar))
            {
                Viewcell.IsEnabled = false;
            }
        }

        /// <summary>
        /// True unlocks the page at full list opacity; false locks it and dims the list to 0.8, as
        /// the constructor does.
        /// </summary>
        public void LockUnlockControls(bool permissao)
        {
            LockControls = permissao;
            LvRiscos.Opacity = permissao ? 1.0 : 0.8;
        }

        /// <summary>
        /// The click handlers show loadingGrid but do not hide it themselves. Hiding it here clears
        /// it once a pushed picker covers this page.
        /// </summary>
        protected override void OnDisappearing()
        {
            loadingGrid.IsVisible = false;
            base.OnDisappearing();
        }
    }
}
