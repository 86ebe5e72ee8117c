/*
 * Shows one Unidade's hazard rows (GridRiscoWCM) in LvRiscos and lets the user mark each row
 * applicable or not and rate its probability and severity for a before side and an after side.
 * ContruirTela loads the rows on a worker thread and binds them on the UI thread. Tapping a rating
 * label opens one of two pickers, chosen by the logged user's AssessmentWCMOpcoes flag: a flat
 * list of MatrizRisco bands, or a per-variable category picker whose summed option weights are
 * mapped to a band. Every rating change goes through RealizarCalculoRisco, which multiplies the
 * weights, looks up the overall risk band and flags the row for saving. VariaveisCategoria keeps
 * the category choices for all rows, and the two Retornar…ParaSalvar/RetornarDadosModificados
 * methods hand the flagged data out for storage.
 */
using CalleRo.Domain.Entidades;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalleRo.PCL.Controls;
using CalleRo.Domain.Entidades.AssessmentWCM.Grids;
using System.ComponentModel;
using CalleRo.Domain.Entidades.NotMapped;
using System.Collections.Generic;
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Enums;
using System.Linq;
using CalleRo.PCL.Banco.Repositorios;
using System.Threading.Tasks;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using CalleRo.PCL.Banco.Repositorios.SELSAVIOQuerys;

namespace CalleRo.PCL.Pages.TabsPrediction
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PerigosPDCPage: ContentPage
    {
        //Listas
        public List<VariavelRisco> ListaVariaveis { get; set; }
        /// <summary>
        /// Each ViewCell that gets a binding context is appended here by OnBindingContextChanged;
        /// this class only ever adds to the list.
        /// </summary>
        List<ViewCell> ViewCells { get; set; }
        /// <summary>
        /// Rows bound to LvRiscos. Handlers find a row by comparing OIDPerigo, as text, with the
        /// tapped control's ClassId, and the first match wins. The setter raises PropertyChanged
        /// only when the whole list is replaced, not when a row inside it is edited, which is why
        /// handlers reset ItemsSource after each change.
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

        List<GridRiscoWCM> _wcmAssesments;

        /// <summary>
        /// Category choices from the variable picker, for all rows at once. Assessment holds either
        /// the row's OIDWCM as text or its MobileID, and TipoAvaliacao tells the before side from
        /// the after side. Entries whose Opcao is null are cleared choices, added by Switch_Tapped
        /// or DeleterarAssessmentsOpcoes.
        /// </summary>
        public List<VariavelCategoria> VariaveisCategoria { get; set; }
        public List<WCMVariavelAssessment> VariaveisAssessment { get; set; }
        /// <summary>
        /// The rating label tapped last. Its ClassId selects the row and its Tipo selects before or
        /// after. The selection callbacks read it after the picker page closes, so it must be set
        /// before that page is pushed.
        /// </summary>
        public CalleRoLabelBorder LabelRisco { get; set; }
        /// <summary>
        /// Matrix bands with Metodo 3, loaded once. In this class Tipo 1 bands rate probability,
        /// Tipo 2 bands rate severity and Tipo 3 bands give the overall risk for a weight product.
        /// </summary>
        public List<MatrizRisco> ListaMatrizRisco { get; set; }

        //Objeto
        Unidade Unidade { get; set; }

        /// <summary>
        /// Permission record for the WCMASSESSMENT screen, or null when the user has none.
        /// OnBindingContextChanged disables every cell unless this record grants Criar or Editar.
        /// </summary>
        Permissao Permissao { get; set; }

        bool LockControls_ = false;
        /// <summary>
        /// Bindable flag that raises PropertyChanged on each set; it is written through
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

        public PerigosPDCPage()
        {
            InitializeComponent();

            // Both lists must exist before any cell binds or any picker returns, because later
            // code calls Add, AddRange and Count on them directly.
            ViewCells = new List<ViewCell>();
            VariaveisCategoria = new List<VariavelCategoria>();

            //Habilita ou não a edição dessa tela
            Permissao = App.UsuarioLogado.Permissoes.Where(x => x.Tela == "WCMASSESSMENT").FirstOrDefault();

            // Only Metodo 3 bands are kept, and every later band lookup filters this list by Tipo,
            // so bands of any other method are never matched.
            ListaMatrizRisco = MatrizRiscoRepository.Get().Where(x => x.Metodo == 3).ToList();

            ListaVariaveis = VariavelRiscoWCMRepository.RetornarVariavelRiscoAssessment();
            // Fills each variable's option list with one repository query per variable, keyed by
            // its OIDVariavelRisco.
            ListaVariaveis.ToList().ForEach(x => x.ListaOpcaoVariavelRisco = OpcaoVariavelRiscoRepository.RetornarOpcaoPorCategoria(x.OIDVariavelRisco).ToList());

            List<OpcaoVariavelRisco> ListaOpcaoVariavelRisco = OpcaoVariavelRiscoRepository.Get();

            // An empty title leaves no text on the back button shown by pages pushed on top of
            // this one.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        /// <summary>
        /// Loads the rows for the given Unidade by its OID and MobileID, then binds them and, when
        /// ID is positive, scrolls to the row whose OIDWCMAssessment equals ID. The work runs in
        /// Task.Run, so the method returns before loading ends and callers cannot expect
        /// wcmAssesments to be filled on return.
        /// </summary>
        public void ContruirTela(Unidade objeto, int ID)
        {
            Task.Run(() =>
            {
                Unidade = objeto;
                List<GridRiscoWCM> gridWcm = WCMAssessmentQueryRepository.RetornarGriRiscoWCM(Unidade.OID, Unidade.MobileID);

                wcmAssesments = new List<GridRiscoWCM>();
                wcmAssesments.AddRange(gridWcm);

                // Binding and scrolling touch the ListView, so they are sent back to the UI
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LvRiscos.ItemsSource = wcmAssesments;

                    if (ID > 0)
                    {
                        // For example, ID 42 centres the row whose OIDWCMAssessment is 42, with
                        // animation; an ID of 0 or below skips scrolling.
                        GridRiscoWCM item = wcmAssesments.Where(x => x.OIDWCMAssessment == ID).FirstOrDefault();
                        LvRiscos.ScrollTo(item, ScrollToPosition.Center, true);
                    }                    
                });

            });
        }

        #region EVENTOS DOS ELEMENTOS

        private void LvRiscos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null raises this event again with a null item, which this
            // check stops; the row never stays highlighted and can be tapped again.
            if (LvRiscos.SelectedItem != null)
            {
                LvRiscos.SelectedItem = null; //Nao marca nenhum campo como padrao
            }
        }

        /// <summary>
        /// Toggles a row between applicable and not applicable. First the row's option choices are
        /// cleared: entries already held in VariaveisCategoria lose their Opcao and OID, or, if
        /// none are held and the row is applicable, DeleterarAssessmentsOpcoes loads the stored
        /// ones as cleared entries. Then the flag flips, the row is marked for saving, the switch
        /// image changes, every rating is reset and the list is rebound. Any exception ends the
        /// handler without a message.
        /// </summary>
        private void Switch_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                var Switch = sender as CalleRoImage;
                // The tapped image's ClassId carries the row's OIDPerigo as text.
                var riskWCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == Switch.ClassId).FirstOrDefault();
                var OIDWCMAssessment = riskWCMAssessment.OIDWCM.ToString();
                var Mobile = riskWCMAssessment.MobileID;

                if (riskWCMAssessment != null)
                {
                    if (!(VariaveisCategoria == null || VariaveisCategoria.Count <= 0))
                    {
                        // An entry matches by OIDWCM text, skipped when that text is "0", or by
                        // MobileID when one is set. For example, a row with OIDWCM 0 and MobileID
                        // m1 matches only entries whose Assessment is m1.
                        List<VariavelCategoria> item = VariaveisCategoria.Where(x => (OIDWCMAssessment != "0" && x.Assessment == OIDWCMAssessment) || (!string.IsNullOrEmpty(Mobile) && x.Assessment == Mobile)).ToList();

                        if (item != null && item.Count > 0)
                        {
                            item.ForEach(x =>
                            {
                                // With Opcao null, RetornarVariaveisAssessmentParaSalvar sends
                                // option 0 for the entry, and OID 0 is sent with it.
                                x.Opcao = null;
                                x.OID = 0;
                            });
                        }
                        else
                        {
                            // Aplicavel is still the value from before the tap here, so stored
                            // options are loaded only when an applicable row is switched off.
                            if (riskWCMAssessment.Aplicavel == true)
                            {
                                DeleterarAssessmentsOpcoes(riskWCMAssessment.OIDWCM.ToString(), riskWCMAssessment.MobileID);
                            }
                        }
                    }
                    else
                    {
                        if (riskWCMAssessment.Aplicavel == true)
                        {
                            DeleterarAssessmentsOpcoes(riskWCMAssessment.OIDWCM.ToString(), riskWCMAssessment.MobileID);
                        }
                    }

                    // The flip follows the clearing above, so the Aplicavel tests there see the
                    // state from before the tap.
                    riskWCMAssessment.Aplicavel = !riskWCMAssessment.Aplicavel;

                    // Marks the row NovoOuAtualizado and Modificado, so RetornarDadosModificados
                    // returns it, and scrolls it into view.
                    AtualizarRegistro(riskWCMAssessment);

                    riskWCMAssessment.ImagemSwitch = riskWCMAssessment.Aplicavel ? "switchon.png" : "switchoff.png";

                    // Ratings are reset whichever way the switch goes, so a re-enabled row starts
                    // with grey cells and zero weights.
                    DeletarAssessment(riskWCMAssessment);


                    // Clearing ItemsSource first makes the ListView rebuild its cells, because the
                    // row objects were changed in place and the list reference is the same.
                    LvRiscos.ItemsSource = null;
                    LvRiscos.ItemsSource = wcmAssesments;
                }
                else if (!string.IsNullOrEmpty(Switch.ClassId))
                    throw new Exception("Nao foi possivel mudar esse assessment para " + (riskWCMAssessment.Aplicavel ? "aplicavel" : "nao aplicavel"));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resets all six rating groups (risk, probability and severity, each for before and after)
        /// to OID 0, zero bounds and weight, grey background #dbdbdb, black text and empty
        /// description and criterion, then zeroes both totals. It does not change Modificado or
        /// Registro, so callers flag the row themselves.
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
        /// Opens the probability picker for the tapped label. Without the AssessmentWCMOpcoes flag
        /// it lists the Tipo 1 bands; with it, it lists the Tipo 1 variables as categories. Choices
        /// already held for this row and side are reused, otherwise WCMRepository.RetornarCategoria
        /// supplies them. When no Tipo 1 variables exist, no page opens.
        /// </summary>
        private void Probabilidade_Click(object sender, System.EventArgs e)
        {
            // Each Tipo 1 variable is wrapped in a VariavelCategoria with only Variavel set;
            // RetornarCategoria receives this as its base list.
            List<VariavelCategoria> ListVariavelCategoria = VariavelRiscoWCMRepository.RetornarVariavelRiscoAssessment().Where(x => x.Tipo == 1).Select(Y => new VariavelCategoria() { Variavel = Y }).ToList();

            // Stored for the selection callback, which runs after the picker closes.
            LabelRisco = sender as CalleRoLabelBorder;

            //Pega o Risco atual 
            GridRiscoWCM riskWCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

            if (!App.UsuarioLogado.AssessmentWCMOpcoes)
            {
                ComboListPage listaPage = new ComboListPage(ListaMatrizRisco.Where(x => x.Tipo == 1));
                listaPage.ItemSelecionado += Probabilidade_ItemSelecionado;

                Navigation.PushAsync(listaPage);
                NavigationPage.SetBackButtonTitle(listaPage, "");
            }
            else
            {
                if (ListVariavelCategoria != null && ListVariavelCategoria.Count > 0)
                {
                    // A row that is not found gives OID 0, text "0" and an empty MobileID, and
                    // with these the filter below matches no entry.
                    int OIDAssessmentInt = riskWCMAssessment != null ? riskWCMAssessment.OIDWCM : 0;
                    string OIDAssessmentString = riskWCMAssessment != null ? riskWCMAssessment.OIDWCM.ToString() : "0";
                    string MobileAssessment = riskWCMAssessment != null ? riskWCMAssessment.MobileID : "";

                    // Held choices must match the row, variable Tipo 1 and the label's
                    // before/after Tipo. When nothing is held the result is null, not an empty
                    // list, and the fallback below is used.
                    List<VariavelCategoria> ListaVariaveisCategoriaTela = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x => ((OIDAssessmentString != "0" && x.Assessment == OIDAssessmentString) || (!string.IsNullOrEmpty(MobileAssessment) && x.Assessment == MobileAssessment)) && x.Variavel.Tipo == 1 && x.TipoAvaliacao == LabelRisco.Tipo).ToList() : null;

                    List<VariavelCategoria> ListaCategorias = ListaVariaveisCategoriaTela != null && ListaVariaveisCategoriaTela.Count > 0 ? ListaVariaveisCategoriaTela : WCMRepository.RetornarCategoria(OIDAssessmentInt,MobileAssessment, 1, LabelRisco.Tipo, ListVariavelCategoria);

                    ComboCategoriaPage listaPage = new ComboCategoriaPage(ListaCategorias);
                    // The two paths subscribe different callbacks: bands come back as
                    // ItemSelecionadoEventArgs, category choices as a List<VariavelCategoria>.
                    listaPage.ItemSelecionado += ProbabilidadeVariave_ItemSelecionado;

                    Navigation.PushAsync(listaPage);
                    NavigationPage.SetBackButtonTitle(listaPage, "");
                }
            }
        }

        /// <summary>
        /// Takes the category choices for one row and side. They are appended to VariaveisCategoria
        /// only when no entries with the same assessment, side and variable type are held yet.
        /// Their option weights are then summed into a Tipo 1 band by RetornarMatrizRisco, and that
        /// band is written into the row's before or after probability. Lista[0] supplies the keys,
        /// so Lista must hold at least one entry.
        /// </summary>
        private void ProbabilidadeVariave_ItemSelecionado(List<VariavelCategoria> Lista)
        {
            //Busca a lista de categoria atual 
            List<VariavelCategoria> ListaVariaveisCategoriaTela = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment && x.TipoAvaliacao == Lista[0].TipoAvaliacao && x.Variavel.Tipo == Lista[0].Variavel.Tipo).ToList() : null;
            if (ListaVariaveisCategoriaTela != null && ListaVariaveisCategoriaTela.Count > 0)
            {
                VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment)
                 .Join(Lista, a => a.Variavel.OID, b => b.Variavel.OID, (a, b) => new VariavelCategoria()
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
                VariaveisCategoria.AddRange(Lista);
            }

            // For example, two options weighing 2 and 3 sum to 5, and the Tipo 1 band whose
            // Inicio-to-Fim range includes 5 is used; when no band matches, the fields below fall
            // back to 0, grey and empty text.
            MatrizRisco matrizRisco = RetornarMatrizRisco(1, Lista);
            GridRiscoWCM riskWCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

            //Caso esteja localizado no banco, apenas edita os dados
            if (riskWCMAssessment != null)
            {
                // Tipo on the label is cast to TipoControleAntesDepois; any value other than Antes
                // writes the after fields.
                if ((TipoControleAntesDepois)LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {
                    // This path does not write ProbabilidadeAntesCriterio or
                    // ProbabilidadeDepoisCriterio, so they keep their earlier values.
                    riskWCMAssessment.ProbabilidadeAntesOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.ProbabilidadeAntesInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.ProbabilidadeAntesFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.ProbabilidadeAntesPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.ProbabilidadeAntesCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.ProbabilidadeAntesCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.ProbabilidadeAntesDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                }
                else
                {
                    riskWCMAssessment.ProbabilidadeDepoisOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.ProbabilidadeDepoisInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.ProbabilidadeDepoisFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.ProbabilidadeDepoisPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.ProbabilidadeDepoisCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.ProbabilidadeDepoisCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.ProbabilidadeDepoisDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                }

                // Recomputes the totals and risk bands, and marks the row for saving through
                // AtualizarRegistro.
                RealizarCalculoRisco(riskWCMAssessment);
            }

            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }

        /// <summary>
        /// Handles a band picked from the flat matrix list and copies its fields, Criterio
        /// included, into the row's before or after probability. If the picked item is not a
        /// MatrizRisco, the as cast gives null and the fields are reset to 0 and grey. The risk is
        /// then recalculated.
        /// </summary>
        private void Probabilidade_ItemSelecionado(object sender, CalleRo.PCL.EvenArgs.ItemSelecionadoEventArgs e)
        {
            MatrizRisco matrizRisco = e.ItemSelecionado as MatrizRisco;
            GridRiscoWCM riskWCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

            //Caso esteja localizado no banco, apenas edita os dados
            if (riskWCMAssessment != null)
            {
                if ((TipoControleAntesDepois)LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {
                    riskWCMAssessment.ProbabilidadeAntesOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.ProbabilidadeAntesInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.ProbabilidadeAntesFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.ProbabilidadeAntesPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.ProbabilidadeAntesCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.ProbabilidadeAntesCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.ProbabilidadeAntesDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                    riskWCMAssessment.ProbabilidadeAntesCriterio = matrizRisco != null ? matrizRisco.Criterio : "";
                }
                else
                {
                    riskWCMAssessment.ProbabilidadeDepoisOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.ProbabilidadeDepoisInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.ProbabilidadeDepoisFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.ProbabilidadeDepoisPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.ProbabilidadeDepoisCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.ProbabilidadeDepoisCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.ProbabilidadeDepoisDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                    riskWCMAssessment.ProbabilidadeDepoisCriterio = matrizRisco != null ? matrizRisco.Criterio : "";
                }

                RealizarCalculoRisco(riskWCMAssessment);
            }

            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }

        /// <summary>
        /// Severity counterpart of Probabilidade_Click, using Tipo 2 bands and variables; on the
        /// band path it also makes this page its own BindingContext.
        /// </summary>
        private void Severidade_Click(object sender, System.EventArgs e)
        {
            List<VariavelCategoria> ListVariavelCategoria = VariavelRiscoWCMRepository.RetornarVariavelRiscoAssessment().Where(x => x.Tipo == 2).Select(Y => new VariavelCategoria() { Variavel = Y }).ToList();

            LabelRisco = sender as CalleRoLabelBorder;

            //Pega o Risco atual 
            GridRiscoWCM riskWCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

            if (!App.UsuarioLogado.AssessmentWCMOpcoes)
            {
                ComboListPage listaPage = new ComboListPage(ListaMatrizRisco.Where(x => x.Tipo == 2));
                listaPage.ItemSelecionado += Severidade_ItemSelecionado;

                Navigation.PushAsync(listaPage);
                NavigationPage.SetBackButtonTitle(listaPage, "");

                // Makes this page the source for its own bindable properties, such as
                // LockControls.
                BindingContext = this;
            }
            else
            {
                if (ListVariavelCategoria != null && ListVariavelCategoria.Count > 0)
                {
                    // A row that is not found gives OID 0, text "0" and an empty MobileID, and
                    // with these the filter below matches no entry.
                    int OIDAssessmentInt = riskWCMAssessment != null ? riskWCMAssessment.OIDWCM : 0;
                    string MobileAssessment = riskWCMAssessment != null ? riskWCMAssessment.MobileID : "";
                    string OIDAssessmentString = riskWCMAssessment != null ? riskWCMAssessment.OIDWCM.ToString() : "0";

                    List<VariavelCategoria> ListaVariaveisCategoriaTela = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x => ((OIDAssessmentString != "0" && x.Assessment == OIDAssessmentString) || (!string.IsNullOrEmpty(MobileAssessment) && x.Assessment == MobileAssessment)) && x.Variavel.Tipo == 2 && x.TipoAvaliacao == LabelRisco.Tipo).ToList() : null;

                    // Held choices for this row, severity and side are reused; otherwise
                    // RetornarCategoria builds the list from the Tipo 2 variables.
                    List<VariavelCategoria> ListaCategorias = ListaVariaveisCategoriaTela != null && ListaVariaveisCategoriaTela.Count > 0 ? ListaVariaveisCategoriaTela : WCMRepository.RetornarCategoria(OIDAssessmentInt, MobileAssessment, 2, LabelRisco.Tipo, ListVariavelCategoria);

                    ComboCategoriaPage listaPage = new ComboCategoriaPage(ListaCategorias);
                    listaPage.ItemSelecionado += SeveridadeVariave_ItemSelecionado;

                    Navigation.PushAsync(listaPage);
                    NavigationPage.SetBackButtonTitle(listaPage, "");
                }
            }
        }

        /// <summary>
        /// Severity counterpart of ProbabilidadeVariave_ItemSelecionado. Choices are appended only
        /// when none are held for the same assessment, side and variable type, their weights are
        /// summed into a Tipo 2 band, and the band, Criterio included, goes into the row's before
        /// or after severity. Lista must hold at least one entry, because Lista[0] supplies the
        /// keys.
        /// </summary>
        private void SeveridadeVariave_ItemSelecionado(List<VariavelCategoria> Lista)
        {
            //Busca a lista de categoria atual 
            List<VariavelCategoria> ListaVariaveisCategoriaTela = VariaveisCategoria.Count > 0 ? VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment && x.TipoAvaliacao == Lista[0].TipoAvaliacao && x.Variavel.Tipo == Lista[0].Variavel.Tipo).ToList() : null;
            if (ListaVariaveisCategoriaTela != null && ListaVariaveisCategoriaTela.Count > 0)
            {
                VariaveisCategoria.Where(x => x.Assessment == Lista[0].Assessment)
                 .Join(Lista, a => a.Variavel.OID, b => b.Variavel.OID, (a, b) => new VariavelCategoria()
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
                VariaveisCategoria.AddRange(Lista);
            }

            // Same weight sum as for probability, but matched against the Tipo 2 bands.
            MatrizRisco matrizRisco = RetornarMatrizRisco(2, Lista);
            GridRiscoWCM riskWCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

            //Caso esteja localizado no banco, apenas edita os dados
            if (riskWCMAssessment != null)
            {
                if ((TipoControleAntesDepois)LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {
                    riskWCMAssessment.SeveridadeAntesOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.SeveridadeAntesInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.SeveridadeAntesFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.SeveridadeAntesPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.SeveridadeAntesCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.SeveridadeAntesCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.SeveridadeAntesDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                    riskWCMAssessment.SeveridadeAntesCriterio = matrizRisco != null ? matrizRisco.Criterio : "";
                }
                else
                {
                    riskWCMAssessment.SeveridadeDepoisOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.SeveridadeDepoisInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.SeveridadeDepoisFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.SeveridadeDepoisPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.SeveridadeDepoisCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.SeveridadeDepoisCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.SeveridadeDepoisDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                    riskWCMAssessment.SeveridadeDepoisCriterio = matrizRisco != null ? matrizRisco.Criterio : "";
                }

                RealizarCalculoRisco(riskWCMAssessment);

                // The row stays Modificado, which RetornarDadosModificados uses to pick it.
                riskWCMAssessment.Modificado = TipoModificado.Modificado;
            }

            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }

        /// <summary>
        /// Handles a band picked from the flat severity list. A null or non-MatrizRisco item resets
        /// the chosen side to 0 and grey before the risk is recalculated.
        /// </summary>
        private void Severidade_ItemSelecionado(object sender, CalleRo.PCL.EvenArgs.ItemSelecionadoEventArgs e)
        {
            MatrizRisco matrizRisco = e.ItemSelecionado as MatrizRisco;
            GridRiscoWCM riskWCMAssessment = wcmAssesments.Where(x => x.OIDPerigo.ToString() == LabelRisco.ClassId).FirstOrDefault();

            if (riskWCMAssessment != null)
            {
                if ((TipoControleAntesDepois)LabelRisco.Tipo == TipoControleAntesDepois.Antes)
                {
                    riskWCMAssessment.SeveridadeAntesOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.SeveridadeAntesInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.SeveridadeAntesFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.SeveridadeAntesPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.SeveridadeAntesCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.SeveridadeAntesCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.SeveridadeAntesDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                    riskWCMAssessment.SeveridadeAntesCriterio = matrizRisco != null ? matrizRisco.Criterio : "";
                }
                else
                {
                    riskWCMAssessment.SeveridadeDepoisOID = matrizRisco != null ? matrizRisco.OID : 0;
                    riskWCMAssessment.SeveridadeDepoisInicio = matrizRisco != null ? matrizRisco.Inicio : 0;
                    riskWCMAssessment.SeveridadeDepoisFim = matrizRisco != null ? matrizRisco.Fim : 0;
                    riskWCMAssessment.SeveridadeDepoisPeso = matrizRisco != null ? matrizRisco.Peso : 0;
                    riskWCMAssessment.SeveridadeDepoisCorFundo = matrizRisco != null ? matrizRisco.CorFundo : "#dbdbdb";
                    riskWCMAssessment.SeveridadeDepoisCorTexto = matrizRisco != null ? matrizRisco.CorTexto : "#000000";
                    riskWCMAssessment.SeveridadeDepoisDescricao = matrizRisco != null ? matrizRisco.Descricao : "";
                    riskWCMAssessment.SeveridadeDepoisCriterio = matrizRisco != null ? matrizRisco.Criterio : "";
                }

                RealizarCalculoRisco(riskWCMAssessment);

                riskWCMAssessment.Modificado = TipoModificado.Modificado;
            }

            LvRiscos.ItemsSource = null;
            LvRiscos.ItemsSource = wcmAssesments;
        }
        #endregion

        #region CALCULO E AÇÕES DE REGRAS
        /// <summary>
        /// Multiplies probability weight by severity weight for each side, stores the products as
        /// TotalAntes and TotalDepois, and takes the first Tipo 3 band whose inclusive Inicio..Fim
        /// range contains each product. A side gets a band only when both of its probability and
        /// severity OIDs are positive; otherwise its risk fields go back to 0 and grey, though the
        /// product is still stored. For example, weights 3 and 4 give 12, which a band from 10 to
        /// 15 matches.
        /// </summary>
        public void RealizarCalculoRisco(GridRiscoWCM WCMAssessment)
        {
            double ResultadoCalculoPesosAntes = WCMAssessment.ProbabilidadeAntesPeso * WCMAssessment.SeveridadeAntesPeso;
            double ResultadoCalculoPesosDepois = WCMAssessment.ProbabilidadeDepoisPeso * WCMAssessment.SeveridadeDepoisPeso;

            WCMAssessment.TotalAntes = ResultadoCalculoPesosAntes;
            WCMAssessment.TotalDepois = ResultadoCalculoPesosDepois;

            MatrizRisco RiscoAntes = WCMAssessment.ProbabilidadeAntesOID > 0 && WCMAssessment.SeveridadeAntesOID > 0 ? ListaMatrizRisco.Where(x => x.Tipo == 3 && x.Inicio <= ResultadoCalculoPesosAntes && x.Fim >= ResultadoCalculoPesosAntes).FirstOrDefault() : null;
            MatrizRisco RiscoDepois = WCMAssessment.ProbabilidadeDepoisOID > 0 && WCMAssessment.SeveridadeDepoisOID > 0 ? ListaMatrizRisco.Where(x => x.Tipo == 3 && x.Inicio <= ResultadoCalculoPesosDepois && x.Fim >= ResultadoCalculoPesosDepois).FirstOrDefault() : null;

            WCMAssessment.RiscoAntesOID = RiscoAntes != null ? RiscoAntes.OID : 0;
            WCMAssessment.RiscoAntesInicio = RiscoAntes != null ? RiscoAntes.Inicio : 0;
            WCMAssessment.RiscoAntesFim = RiscoAntes != null ? RiscoAntes.Fim : 0;
            WCMAssessment.RiscoAntesPeso = RiscoAntes != null ? RiscoAntes.Peso : 0;
            WCMAssessment.RiscoAntesCorFundo = RiscoAntes != null ? RiscoAntes.CorFundo : "#dbdbdb";
            WCMAssessment.RiscoAntesCorTexto = RiscoAntes != null ? RiscoAntes.CorTexto : "#000000";
            WCMAssessment.RiscoAntesDescricao = RiscoAntes != null ? RiscoAntes.Descricao : "";
            WCMAssessment.RiscoAntesCriterio = RiscoAntes != null ? RiscoAntes.Criterio : "";

            WCMAssessment.RiscoDepoisOID = RiscoDepois != null ? RiscoDepois.OID : 0;
            WCMAssessment.RiscoDepoisInicio = RiscoDepois != null ? RiscoDepois.Inicio : 0;
            WCMAssessment.RiscoDepoisFim = RiscoDepois != null ? RiscoDepois.Fim : 0;
            WCMAssessment.RiscoDepoisPeso = RiscoDepois != null ? RiscoDepois.Peso : 0;
            WCMAssessment.RiscoDepoisCorFundo = RiscoDepois != null ? RiscoDepois.CorFundo : "#dbdbdb";
            WCMAssessment.RiscoDepoisCorTexto = RiscoDepois != null ? RiscoDepois.CorTexto : "#000000";
            WCMAssessment.RiscoDepoisDescricao = RiscoDepois != null ? RiscoDepois.Descricao : "";
            WCMAssessment.RiscoDepoisCriterio = RiscoDepois != null ? RiscoDepois.Criterio : "";

            // Every recalculation marks the row for saving, even when the band it finds is
            // unchanged.
            AtualizarRegistro(WCMAssessment);
        }

        /// <summary>
        /// Sets the save flags RetornarDadosModificados reads and centres the row without
        /// animation; because it scrolls LvRiscos, it must run on the UI thread.
        /// </summary>
        public void AtualizarRegistro(GridRiscoWCM WCMAssessment)
        {
            WCMAssessment.Registro = StatusRegistro.NovoOuAtualizado;
            WCMAssessment.Modificado = TipoModificado.Modificado;
            LvRiscos.ScrollTo(WCMAssessment, ScrollToPosition.Center, false);
        }

        /// <summary>
        /// Returns only the rows whose Modificado flag is set, after ValidarWCMs has filled
        /// one-sided ratings and converted them; rows not touched since loading are left out.
        /// </summary>
        public List<WCMAssessment> RetornarDadosModificados()
        {
            List<GridRiscoWCM> ListaWCMs = wcmAssesments.Where(x => x.Modificado == TipoModificado.Modificado).ToList();

            return ValidarWCMs(ListaWCMs);
        }

        /// <summary>
        /// For each row, a probability or severity rated on only one side is copied to the other
        /// side, so a rating given only for before also counts for after, and the reverse. The risk
        /// is then recalculated and each row is mapped to a WCMAssessment that keeps only OIDs. A
        /// missing MobileID gets a new GUID in the returned object only; the row itself keeps its
        /// empty MobileID.
        /// </summary>
        private List<WCMAssessment> ValidarWCMs(List<GridRiscoWCM> wcms)
        {
            foreach (GridRiscoWCM wcm in wcms)
            {
                // When both sides are 0, neither this block nor the next one runs and the factor
                // stays unrated.
                if (wcm.ProbabilidadeAntesOID == 0 && wcm.ProbabilidadeDepoisOID != 0)
                {
                    wcm.ProbabilidadeAntesOID = wcm.ProbabilidadeDepoisOID;
                    wcm.ProbabilidadeAntesInicio = wcm.ProbabilidadeDepoisInicio;
                    wcm.ProbabilidadeAntesFim = wcm.ProbabilidadeDepoisFim;
                    wcm.ProbabilidadeAntesPeso = wcm.ProbabilidadeDepoisPeso;
                    wcm.ProbabilidadeAntesCorFundo = wcm.ProbabilidadeDepoisCorFundo;
                    wcm.ProbabilidadeAntesCorTexto = wcm.ProbabilidadeDepoisCorTexto;
                    wcm.ProbabilidadeAntesDescricao = wcm.ProbabilidadeDepoisDescricao;
                    wcm.ProbabilidadeAntesCriterio = wcm.ProbabilidadeDepoisCriterio;
                }

                // Runs after the copy above; if that copy ran, Depois is already non-zero and this
                // test is false.
                if (wcm.ProbabilidadeDepoisOID == 0 && wcm.ProbabilidadeAntesOID != 0)
                {
                    wcm.ProbabilidadeDepoisOID = wcm.ProbabilidadeAntesOID;
                    wcm.ProbabilidadeDepoisInicio = wcm.ProbabilidadeAntesInicio;
                    wcm.ProbabilidadeDepoisFim = wcm.ProbabilidadeAntesFim;
                    wcm.ProbabilidadeDepoisPeso = wcm.ProbabilidadeAntesPeso;
                    wcm.ProbabilidadeDepoisCorFundo = wcm.ProbabilidadeAntesCorFundo;
                    wcm.ProbabilidadeDepoisCorTexto = wcm.ProbabilidadeAntesCorTexto;
                    wcm.ProbabilidadeDepoisDescricao = wcm.ProbabilidadeAntesDescricao;
                    wcm.ProbabilidadeDepoisCriterio = wcm.ProbabilidadeAntesCriterio;
                }

                if (wcm.SeveridadeAntesOID == 0 && wcm.SeveridadeDepoisOID != 0)
                {
                    wcm.SeveridadeAntesOID = wcm.SeveridadeDepoisOID;
                    wcm.SeveridadeAntesInicio = wcm.SeveridadeDepoisInicio;
                    wcm.SeveridadeAntesFim = wcm.SeveridadeDepoisFim;
                    wcm.SeveridadeAntesPeso = wcm.SeveridadeDepoisPeso;
                    wcm.SeveridadeAntesCorFundo = wcm.SeveridadeDepoisCorFundo;
                    wcm.SeveridadeAntesCorTexto = wcm.SeveridadeDepoisCorTexto;
                    wcm.SeveridadeAntesDescricao = wcm.SeveridadeDepoisDescricao;
                    wcm.SeveridadeAntesCriterio = wcm.SeveridadeDepoisCriterio;
                }

                if (wcm.SeveridadeDepoisOID == 0 && wcm.SeveridadeAntesOID != 0)
                {
                    wcm.SeveridadeDepoisOID = wcm.SeveridadeAntesOID;
                    wcm.SeveridadeDepoisInicio = wcm.SeveridadeAntesInicio;
                    wcm.SeveridadeDepoisFim = wcm.SeveridadeAntesFim;
                    wcm.SeveridadeDepoisPeso = wcm.SeveridadeAntesPeso;
                    wcm.SeveridadeDepoisCorFundo = wcm.SeveridadeAntesCorFundo;
                    wcm.SeveridadeDepoisCorTexto = wcm.SeveridadeAntesCorTexto;
                    wcm.SeveridadeDepoisDescricao = wcm.SeveridadeAntesDescricao;
                    wcm.SeveridadeDepoisCriterio = wcm.SeveridadeAntesCriterio;
                }

                // Recalculating also goes through AtualizarRegistro, so the ListView scrolls once
                // for each row.
                RealizarCalculoRisco(wcm);
            }

            // The grid's display fields (bounds, colours, descriptions) are dropped; only IDs,
            // flags and the switch image reach the returned objects.
            return wcms.Select(X => new WCMAssessment() { Aplicavel = X.Aplicavel, ImagemSwitch = X.ImagemSwitch, MobileID = string.IsNullOrEmpty(X.MobileID) ? Guid.NewGuid().ToString() : X.MobileID, Modificado = X.Modificado, OID = X.OIDWCM, OIDWCMAssessment = X.OIDWCMAssessment, Perigo = X.OIDPerigo, ProbabilidadeAntes = X.ProbabilidadeAntesOID, ProbabilidadeDepois = X.ProbabilidadeDepoisOID, Registro = X.Registro, RiscoAntes = X.RiscoAntesOID, RiscoDepois = X.RiscoDepoisOID, SeveridadeAntes = X.SeveridadeAntesOID, SeveridadeDepois = X.SeveridadeDepoisOID, Tarefa = X.Tarefa }).ToList();
        }

        /// <summary>
        /// Property-changed handler for a StackLayout: shows it at half opacity while disabled and
        /// full opacity while enabled. It runs for every property change, not only IsEnabled.
        /// </summary>
        private void stackMudarOpacidade(object sender, PropertyChangedEventArgs e)
        {
            var valor = sender as StackLayout;
            valor.Opacity = (valor.IsEnabled) ? 1 : 0.5;
        }

        /// <summary>
        /// Sums the Peso of each entry's Opcao and returns the first band of the given Tipo whose
        /// inclusive range holds the sum, or null when that Tipo has no bands or no range matches.
        /// Every entry must carry an Opcao. The parameter hides the VariaveisCategoria property, so
        /// only the list passed in is summed.
        /// </summary>
        public MatrizRisco RetornarMatrizRisco(int Tipo, List<VariavelCategoria> VariaveisCategoria)
        {
            List<MatrizRisco> ListaRetorno = ListaMatrizRisco.Where(x => x.Tipo == Tipo).ToList();

            if (ListaRetorno == null || ListaRetorno.Count <= 0)
                return null;
            else
            {
                double TotalSoma = VariaveisCategoria.Select(x => x.Opcao.Peso).Sum();

                MatrizRisco ReturnObject = ListaRetorno.Where(x => x.Inicio <= TotalSoma && x.Fim >= TotalSoma).FirstOrDefault();

                return ReturnObject;
            }
        }

        /// <summary>
        /// Maps every held choice, cleared ones included, to a WCMVariavelAssessment stamped with
        /// the current UTC time and NovoOuAtualizado. Antes and Depois come from TipoAvaliacao, a
        /// cleared choice sends Opcao 0 and a missing MobileID gets a new GUID. Returns null, not
        /// an empty list, when nothing is held.
        /// </summary>
        public List<WCMVariavelAssessment> RetornarVariaveisAssessmentParaSalvar()
        {
            if (VariaveisCategoria != null && VariaveisCategoria.Count > 0)
                return VariaveisCategoria.Select(x => new WCMVariavelAssessment() { OIDOpcao = x.OIDAssesmentOpcao, Antes = x.TipoAvaliacao == TipoControleAntesDepois.Antes, Depois = x.TipoAvaliacao == TipoControleAntesDepois.Depois, Assessment = x.Assessment, SYNC_DATE = DateTime.UtcNow, Registro = StatusRegistro.NovoOuAtualizado, Opcao = x.Opcao == null ? 0 : x.Opcao.OID, OID = x.OID, MobileID = string.IsNullOrEmpty(x.MobileID) ? Guid.NewGuid().ToString() : x.MobileID }).ToList();
            else
                return null;
        }

        /// <summary>
        /// Loads the options stored for an assessment, by OID text or MobileID, and appends each to
        /// VariaveisCategoria with Opcao null, keeping its OID, MobileID and option link. The save
        /// list later sends them with option 0. The side comes from the Antes flag, and false means
        /// Depois.
        /// </summary>
        public void DeleterarAssessmentsOpcoes(string OIDAssessment, string Mobile)
        {
            List<WCMVariavelAssessment> ListaRetorno = WCMAssessmentOpcaoRepository.RetornarPorAssessment(OIDAssessment, Mobile);

            if (ListaRetorno != null)
            {
                List<VariavelCategoria> NewsItens = ListaRetorno.Select(x => new VariavelCategoria() { Assessment = x.Assessment, MobileID = x.MobileID, OIDAssesmentOpcao = x.OIDOpcao, OID = x.OID, TipoAvaliacao = x.Antes ? TipoControleAntesDepois.Antes : TipoControleAntesDepois.Depois, Opcao = null }).ToList();

                VariaveisCategoria.AddRange(NewsItens);
            }
        }

        #endregion


        /// <summary>
        /// Runs as each ViewCell receives its row: the cell is recorded in ViewCells and disabled
        /// when the user has no WCMASSESSMENT permission or that permission grants neither Criar
        /// nor Editar, so its controls do not respond.
        /// </summary>
        void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            base.OnBindingContextChanged();
            var cell = (ViewCell)sender;

            ViewCells.Add(cell);


            if (Permissao == null || (!Permissao.Criar && !Permissao.Editar))
            {
                cell.IsEnabled = false;
            }
        }

        /// <summary>
        /// Writes LockControls, which notifies bindings, and shows the list at full opacity when
        /// the argument is true and at 0.8 when it is false.
        /// </summary>
        public void LockUnlockControls(bool permissao)
        {
            LockControls = permissao;

            LvRiscos.Opacity = (permissao) ? 1 : 0.8;
        }
    }
}
