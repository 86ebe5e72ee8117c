/*
 * Drives a drill-down browser over a cached unit hierarchy: a list shows one level of units, and a
 * breadcrumb strip of tagged labels records the path taken to reach it. AdicionarFilhosPagina
 * loads the root units or the children of a unit, each with its assessment results, then on the
 * main thread replaces Unidades and appends a breadcrumb through ConstruirHierarquia. Tapping a
 * list row either opens a ProcessoWCM page for process units or drills down, while tapping a
 * breadcrumb or pressing back trims the strip and reloads that level. Sync events toggle the list
 * and flags on the main thread, and a finished sync refreshes the shared caches in UnidadeAuxiliar
 * and TarefaWCMAuxiliar before reloading the current level.
 */
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Dados;
using CalleRo.PCL.Banco.Repositorios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Banco.Repositorios.AssessmentWCM;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MasterDetailPage = Xamarin.Forms.MasterDetailPage;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InicioPageWCM : ContentPage
    {
        /// <summary>
        /// Backing field for Unidades; it holds the level currently shown.
        /// </summary>
        private List<Unidade> Unidades_;

        /// <summary>
        /// Unit picked by a row, breadcrumb or risk-class tap; a finished sync reloads its
        /// children, and ConstruirHierarquia falls back to it when given null.
        /// </summary>
        private Unidade UnidadeSelecionada { get; set; }

        /// <summary>
        /// Last unit passed to AdicionarFilhosPagina, so a save on a child page can reload that
        /// same level.
        /// </summary>
        private Unidade UnidadeSelec { get; set; }

        /// <summary>
        /// Risk-matrix entries of type Risco and method Assessment, each wrapped as a
        /// ResultadoAssessmentUnidade whose Classe is the entry's OID.
        /// </summary>
        List<Domain.Entidades.ResultadoAssessmentUnidade> ListaRiscos { get; set; }

        /// <summary>
        /// Menu host whose IsPresented flag the menu tap sets.
        /// </summary>
        private MasterDetailPage MDPage { get; set; }

        public List<Unidade> Unidades
        {
            get { return Unidades_; }
            // Every assignment is re-sorted by Descricao before notifying, so units given as "B",
            // "A" are shown as "A", "B".
            set
            {
                Unidades_ = value.OrderBy(x => x.Descricao).ToList();
                OnPropertyChanged("Unidades");
            }
        }


        public InicioPageWCM(MasterDetailPage mdetail)
        {
            InitializeComponent();
           
            // Runs before MDPage is assigned and reads the size of Application.Current.MainPage,
            // so it needs the app's main page to exist already.
            AplicarConfiguracaoInicial();          
            MDPage = mdetail;
        }

        private void AplicarConfiguracaoInicial()
        {
            // Records the logged-in user name only when no previous user has been saved, so an
            // existing value is never overwritten here.
            if(DependencyService.Get<ISalvaUsuario>().BuscarUltimoUsuario() == null)
            {
                DependencyService.Get<ISalvaUsuario>().SalvarUltimoUsuario(App.UsuarioLogado.UserName);
            }
            

            //Titulo do botao de voltar
            NavigationPage.SetBackButtonTitle(this, "");

            if (Device.RuntimePlatform == Device.iOS)
            {
                //Retira o espaço da Status Bar superior - iPhone X

                int width = Convert.ToInt32(Application.Current.MainPage.Width);
                int height = Convert.ToInt32(Application.Current.MainPage.Height);
                // Safe area is turned off only when the main page measures exactly 375 by 812; any
                // other iOS size keeps the default.
                if (width == 375 && height == 812)
                {
                    On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(false);
                }
            }
        }

        /// <summary>
        /// Runs on a background thread from the tap handlers and OnAppearing, so the list and
        /// breadcrumb are changed only inside BeginInvokeOnMainThread.
        /// </summary>
        public void AdicionarFilhosPagina(Unidade Unidade)
        {
            try
            {
                UnidadeSelec = Unidade;
                List<Unidade> ResultadoUnidades = new List<Unidade>();

                // The root level is loaded only when the breadcrumb strip is empty and no unit is
                // given; in every other case the children of the given unit are loaded.
                if (stNavegacao.Children == null || stNavegacao.Children.Count <= 0)
                {
                    if (Unidade == null)
                    {
                        // Root units are those with Nivel 1 and Tipo Unidade, copied into new
                        // objects that carry their assessment results fetched per OID.
                        ResultadoUnidades = UnidadeAuxiliar.TodasUnidades.Where(x => x.Nivel == 1 && x.Tipo == (int)Domain.Enums.TipoUnidade.Unidade).Select(y => new Unidade()
                        {
                            OID = y.OID,
                            Acao = y.Acao,
                            ResultadoAssessmentUnidade = WCMAssessmentResultadoRepository.RetornarResultadosUnidadeClasse(y.OID),
                            Tipo = y.Tipo,
                            Ambientes = y.Ambientes,
                            Caracterizacao = y.Caracterizacao,
                            Descricao = y.Descricao,
                            MobileID = y.MobileID,
                            NovoRegistro = y.NovoRegistro,
                            NumeroPessoas = y.NumeroPessoas,
                            Superior = y.Superior,
                            SYNC_DATE = y.SYNC_DATE,
                            TarefaWCM = y.TarefaWCM,
                            UnidadeId = y.UnidadeId,
                            UsuarioCadastro = y.UsuarioCadastro
                        }).ToList();

                        Device.BeginInvokeOnMainThread(() =>
                       {
                           Unidades = ResultadoUnidades;
                       });

                        // The root level adds no breadcrumb, so the strip stays empty until the
                        // first drill-down.
                        return;
                    }
                }

                // Children are the cached units whose Superior equals the given unit's OID, copied
                // in the same way as the root units.
                ResultadoUnidades = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == Unidade.OID).Select(y => new Unidade()
                {
                    OID = y.OID,
                    Acao = y.Acao,
                    ResultadoAssessmentUnidade = WCMAssessmentResultadoRepository.RetornarResultadosUnidadeClasse(y.OID),
                    Tipo = y.Tipo,
                    Ambientes = y.Ambientes,
                    Caracterizacao = y.Caracterizacao,
                    Descricao = y.Descricao,
                    MobileID = y.MobileID,
                    NovoRegistro = y.NovoRegistro,
                    NumeroPessoas = y.NumeroPessoas,
                    Superior = y.Superior,
                    SYNC_DATE = y.SYNC_DATE,
                    TarefaWCM = y.TarefaWCM,
                    UnidadeId = y.UnidadeId,
                    UsuarioCadastro = y.UsuarioCadastro
                }).ToList();

                Device.BeginInvokeOnMainThread(() =>
               {
                   Unidades = ResultadoUnidades;
                   // The breadcrumb is added only after the list is replaced, and it is queued
                   // behind any removal queued earlier by TappedHirarquia_Tapped.
                   ConstruirHierarquia(Unidade);
               });
            }
            catch (Exception Ex)
            {
                // Any failure while loading shows the maintenance popup and posts the message to
                // the bug endpoint instead of propagating.
                PopUpInfo.MostrarMsgServidorManutencao("ErroRetornarClasseRisco");
                BugReportService.Post(App.URLServidor + "Bug/", App.TokenAutenticacao, App.UsuarioLogado.UserName,
                    AuxiliarGeral.RetornarTextoParaEnvio("Método: InicioPageWCM <br/> Classe: AdicionarFilhosPagina <br/> Erro: " + Ex.Message));
            }
        }

        /// <summary>
        /// Appends one breadcrumb label for the given unit, or for UnidadeSelecionada when the
        /// argument is null.
        /// </summary>
        public void ConstruirHierarquia(Unidade Unidade)
        {
            if (Unidade == null && UnidadeSelecionada == null)
            {
                return;
            }

            ScrollViewControles.IsVisible = true;

            if (stNavegacao.Children != null && stNavegacao.Children.Count > 0)
            {
                foreach (View VIW in stNavegacao.Children)
                {
                    if (VIW is CalleRoLabel)
                    {
                        // A label whose Tag equals this unit (compared with ==) is already in the
                        // strip, so nothing is added and no duplicate crumb appears.
                        if (((CalleRoLabel)VIW).Tag == Unidade)
                        {
                            return;
                        }
                    }
                }
            }

            // IndiceNavegacao is the label's position at insertion, so with two crumbs already
            // present the new one gets index 2; trimming later depends on these indexes rising
            // from left to right.
            CalleRoLabel lbl = new CalleRoLabel
            {
                Text = Unidade != null ? Unidade.Descricao + " > " : UnidadeSelecionada.Descricao + " > ",
                Tag = Unidade != null ? Unidade : UnidadeSelecionada,
                IndiceNavegacao = stNavegacao.Children.Count
            };

            var TGR_ItemTapped = new TapGestureRecognizer();
            TGR_ItemTapped.Tapped += TappedHirarquia_Tapped;
            lbl.GestureRecognizers.Add(TGR_ItemTapped);

            //Adiciona na StackLayout de navegação a Hirarquia da Estrutura
            stNavegacao.Children.Add(lbl);

            // The scroll is started without being awaited, so the method returns before the strip
            // reaches the new label.
            ScrollViewControles.ScrollToAsync(lbl, ScrollToPosition.End, true);
        }

        /// <summary>
        /// Makes the tapped crumb's unit the selection, removes that crumb and every crumb after
        /// it, then reloads its children, which adds the crumb back. For crumbs A(0) &gt; B(1) &gt;
        /// C(2), tapping B removes B and C, loads B's children and rebuilds B at index 1.
        /// </summary>
        private async void TappedHirarquia_Tapped(object sender, EventArgs e)
        {
            loadingGrid.IsVisible = true;

            await Task.Run(() =>
            {
                UnidadeSelecionada = (Unidade)((CalleRoLabel)sender).Tag;
                int Indice = ((CalleRoLabel)sender).IndiceNavegacao;

                {
                    // A snapshot is taken because the removal loop changes the children collection
                    // it would otherwise be enumerating.
                    List<View> HierarquiaParaExcluir = stNavegacao.Children.ToList();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (View item in HierarquiaParaExcluir)
                        {
                            // Each child is cast to CalleRoLabel, so the strip is expected to hold
                            // only breadcrumb labels.
                            if (((CalleRoLabel)item).IndiceNavegacao >= Indice)
                            {
                                stNavegacao.Children.Remove(item);
                            }
                        }
                    });
                }

                AdicionarFilhosPagina(UnidadeSelecionada);
            });

            loadingGrid.IsVisible = false;
        }

        /// <summary>
        /// Rows are handled on a background thread; process units open their own page, and any
        /// other unit is drilled into.
        /// </summary>
        private void LVEstrutura_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                loadingGrid.IsVisible = true;

                 Task.Run(() =>
                {
                    if (e.Item != null)
                    {
                        Unidade ObjetoNavegacao = (Unidade)e.Item;

                        if (ObjetoNavegacao != null && ObjetoNavegacao.Tipo == (int)Domain.Enums.TipoUnidade.Processo)
                        {
                            // The process page receives the process's direct children taken from
                            // the cache.
                            List<Unidade> UnidadesFilhas = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == ObjetoNavegacao.OID).ToList();
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // The page title joins the breadcrumb text with the item's
                                // TextoNavegacao after its ">" characters are stripped.
                                ProcessoWCM ProcessoPage = new ProcessoWCM(GetHierarquia() + ObjetoNavegacao.TextoNavegacao.Replace(">", ""), ObjetoNavegacao, UnidadesFilhas);

                                // After a save on the process page, Page_ClickSalvar reloads the
                                // current level so updated results appear.
                                ProcessoPage.ClickSalvar += Page_ClickSalvar;

                                await Navigation.PushAsync(ProcessoPage);
                            });
                        }
                        else if (ObjetoNavegacao != null)
                        {
                            UnidadeSelecionada = (Unidade)e.Item;
                            AdicionarFilhosPagina(ObjetoNavegacao);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                    {
                        loadingGrid.IsVisible = false;
                    });
                    }

                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reloads the level last loaded by AdicionarFilhosPagina.
        /// </summary>
        private void Page_ClickSalvar()
        {
            AdicionarFilhosPagina(UnidadeSelec);
        }

        /// <summary>
        /// Handles a tap on a risk-class label whose Tag holds a ResultadoAssessmentUnidade.
        /// </summary>
        private void ClasseRisco_ItemClick(object obj, EventArgs e)
        {
            loadingGrid.IsVisible = true;

            Task.Delay(200);
            Domain.Entidades.ResultadoAssessmentUnidade ResultadoAssessment = (obj as CalleRoLabel).Tag as Domain.Entidades.ResultadoAssessmentUnidade;

            // A class with at least one result opens the consultation page for it; with a count of
            // zero or less the unit behind the result is loaded by OID and type instead.
            if (ResultadoAssessment != null && ResultadoAssessment.Qtde > 0)
            {
                ConsultaAssessmentPage ConsultaAssessment_Page = new ConsultaAssessmentPage(ResultadoAssessment);
                ConsultaAssessment_Page.ClickSalvar += Page_ClickSalvar;
                Navigation.PushAsync(ConsultaAssessment_Page);
                NavigationPage.SetBackButtonTitle(ConsultaAssessment_Page, "");
            }
            else
            {
                Unidade AssessmentCarregado = UnidadeRepository.RetornarPorOIDeTipo(ResultadoAssessment.Unidade, (int)ResultadoAssessment.Tipo);

                // As with a list row, a process unit opens ProcessoWCM with its cached children,
                // and other units are drilled into.
                if (AssessmentCarregado != null && AssessmentCarregado.Tipo == (int)Domain.Enums.TipoUnidade.Processo)
                {
                    ProcessoWCM ProcessoPage = new ProcessoWCM(GetHierarquia() + AssessmentCarregado.TextoNavegacao.Replace(">", ""), AssessmentCarregado, UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == AssessmentCarregado.OID).ToList());

                    ProcessoPage.ClickSalvar += Page_ClickSalvar;

                    Navigation.PushAsync(ProcessoPage);
                    NavigationPage.SetBackButtonTitle(ProcessoPage, "");
                }
                else
                {
                    // As with a tapped row, the unit becomes the selection, so a later sync
                    // reloads this level.
                    UnidadeSelecionada = AssessmentCarregado;
                    AdicionarFilhosPagina(AssessmentCarregado);
                }
            }

            loadingGrid.IsVisible = false;
        }

        /// <summary>
        /// The steps run on the main thread in this order: list re-enabled and sync flag cleared,
        /// then a maintenance or changed-permissions popup ends the handler before any cache is
        /// refreshed.
        /// </summary>
        void Handle_SyncFininshed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LVEstrutura.IsEnabled = true;
                App.Sincronizando = false;

                if (App.ServidorEmManutencao)
                {
                    PopUpInfo.MostrarMsgServidorManutencao();
                    return;
                }

                if (App.PermissoesTelasAlteradas.Count > 0)
                {
                    PopUpInfo.MostrarMsgPermissoesAlteradas();
                    return;
                }

                VerificaSeTemErros();
                // The shared caches are replaced from the repositories before the level is
                // reloaded, so the reload reads the fresh data.
                UnidadeAuxiliar.TodasUnidades = UnidadeRepository.GetAll();
                TarefaWCMAuxiliar.TodasTarefasWCM = TarefaWCMRepository.Get();
                ListaRiscos = MatrizRiscoRepository.Get().Where(x => x.Tipo == (int)Domain.Enums.TipoVariavelRisco.Risco && x.Metodo == (int)Domain.Enums.MetodosWCM.Assessment).Select(y => new Domain.Entidades.ResultadoAssessmentUnidade() { RiscoDepois = y, Classe = y.OID }).ToList();
                // Reloads the children of the current selection rather than returning to the root.
                AdicionarFilhosPagina(UnidadeSelecionada);
            });
        }

        void Handle_OnError()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LVEstrutura.IsEnabled = true;
                App.Sincronizando = false;
                VerificaSeTemErros();
            });
        }

        /// <summary>
        /// The list stays disabled from sync start until the finished or error handler re-enables
        /// it.
        /// </summary>
        void Handle_StartSyncEvent()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Sincronizando = true;
                LVEstrutura.IsEnabled = false;
                VerificaSeTemErros();
            });
        }

        void Sync_TapBotaoInfo()
        {
            LogErrosSyncPage LogErrosSyncPage = new LogErrosSyncPage();
            Navigation.PushAsync(LogErrosSyncPage);
        }

        /// <summary>
        /// Greys the page background when the app reports a sync error; this method never restores
        /// the colour.
        /// </summary>
        void VerificaSeTemErros()
        {
            if (App.HasSyncError)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    BackgroundColor = Xamarin.Forms.Color.FromHex("#D3D3D3");
                });
            }
        }

        /// <summary>
        /// Concatenates each breadcrumb's text followed by a space, so crumbs "Plant &gt; " and
        /// "Line &gt; " give "Plant &gt;  Line &gt;  ".
        /// </summary>
        private string GetHierarquia()
        {
            string Hirarquia = "";

            foreach (View VIW in stNavegacao.Children)
            {
                if (VIW is CalleRoLabel)
                {
                    Hirarquia = Hirarquia + ((CalleRoLabel)VIW).Text + " ";
                }
            }

            return Hirarquia;
        }

        /// <summary>
        /// Always returns true, so the hardware back button never leaves this page: it closes a
        /// visible popup first, otherwise steps back one level.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (PopUpInfo.IsVisible)
            {
                PopUpInfo.IsVisible = false;

                return true;
            }

            if (stNavegacao.Children.Count > 1)
            {
                // Tapping the second-to-last crumb removes it and the last one, then rebuilds it,
                // leaving the strip one crumb shorter and showing that unit's children.
                CalleRoLabel lblVoltarPagina = stNavegacao.Children[stNavegacao.Children.Count - 2] as CalleRoLabel;
                if (lblVoltarPagina != null)
                {
                    TappedHirarquia_Tapped(lblVoltarPagina, new EventArgs());
                }
            }

            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            loadingGrid.IsVisible = true;
            await Task.Run(() =>
            {
                // Caches are loaded only when still null, so returning to the page reuses the data
                // already held.
                if (UnidadeAuxiliar.TodasUnidades == null)
                {
                    UnidadeAuxiliar.TodasUnidades = UnidadeRepository.GetAll();
                }

                if (TarefaWCMAuxiliar.TodasTarefasWCM == null)
                {
                    TarefaWCMAuxiliar.TodasTarefasWCM = TarefaWCMRepository.Get();
                }

                if (ListaRiscos == null)
                {
                    ListaRiscos = MatrizRiscoRepository.Get().Where(x => x.Tipo == (int)Domain.Enums.TipoVariavelRisco.Risco && x.Metodo == (int)Domain.Enums.MetodosWCM.Assessment).Select(y => new Domain.Entidades.ResultadoAssessmentUnidade() { RiscoDepois = y, Classe = y.OID }).ToList();

                }

                // The root level is loaded only when units exist and no breadcrumb is present, so
                // coming back to the page keeps the current drill-down.
                if(UnidadeAuxiliar.TodasUnidades != null && UnidadeAuxiliar.TodasUnidades.Count > 0 && stNavegacao.Children.Count == 0)
                {
                    AdicionarFilhosPagina(null);
                }
               
            });
            loadingGrid.IsVisible = false;
        }

        /// <summary>
        /// Opens the menu of the page passed to the constructor.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            MDPage.IsPresented = true;
        }
    }
}
