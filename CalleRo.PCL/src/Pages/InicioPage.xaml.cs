/*
 * Drives a home page that lets the user walk down a tree of Unidade records taken from the local
 * repository. It shows either a list of units or, under a unit of Tipo 100, a sortable list of its
 * tasks (Tipo 1). Taps on list items and breadcrumb labels run ItemClicado on a background task.
 * ItemClicado hands off to TarefaClicada, which opens a task page, or to UnidadeClicada, which
 * trims or extends the breadcrumb in stNavegacao and refills the lists. All UI changes are
 * marshalled back through Device.BeginInvokeOnMainThread. UnidadeAuxiliar.TodasUnidades is a
 * shared cache: it is loaded in AplicarConfigInicial and OnAppearing and set to null in
 * OnDisappearing. Reorder mode lets tasks be dragged, then numbers them and sends the sequence
 * through SyncService or stores it locally when offline.
 */
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.Tarefa;
using Callero.Service;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalleRo.PCL.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class InicioPage : ContentPage
    {
        /// <summary>
        /// Backing field of ListaUnidades; the setter stores a sorted copy, not the collection it
        /// is given.
        /// </summary>
        private ObservableCollection<Unidade> ListaUnidades_;
        /// <summary>
        /// True while the task list of a Tipo 100 unit is shown. ModoReordenacao reads it to decide
        /// whether BtnNovo may be visible.
        /// </summary>
        private bool EstaEmTarefas_;
        /// <summary>
        /// Backing field of ListaTarefas, kept sorted by SequenciaExibicao and then Descricao.
        /// </summary>
        private List<Unidade> ListaTarefas_;
        private bool ModoReordenacao_;
        private bool Sincronizando_;
        /// <summary>
        /// Maps a unit's TextoNavegacao to its breadcrumb label. Units are found again by their
        /// text, so two units with the same TextoNavegacao share one label.
        /// </summary>
        Dictionary<string, CalleRoLabel> MapaNavegacao;

        public ObservableCollection<Unidade> ListaUnidades
        {
            get { return ListaUnidades_; }
            set
            {
                //Estabelece a ordem dos itens

                ListaUnidades_ = value.OrderBy(x => x.Descricao).ToObservableCollection<Unidade>();
                OnPropertyChanged("ListaUnidades");
            }

        }

        public bool EstaEmTarefas
        {
            get { return EstaEmTarefas_; }
            set
            {
                EstaEmTarefas_ = value;
                OnPropertyChanged("EstaEmTarefas");
            }
        }

        public List<Unidade> ListaTarefas
        {
            get { return ListaTarefas_; }
            set
            {
                //Estebele a ordem das tarefas
                ListaTarefas_ = value.OrderBy(x => x.SequenciaExibicao).ThenBy(x => x.Descricao).ToList();
                OnPropertyChanged("ListaTarefas");
            }
        }

        public bool ModoReordenacao
        {
            get { return ModoReordenacao_; }
            set
            {

                ModoReordenacao_ = value;
                // Items can be dragged only by their drag indicator, and only while in reorder
                // mode.
                lvTarefas.DragStartMode = (value) ? Syncfusion.ListView.XForms.DragStartMode.OnDragIndicator : Syncfusion.ListView.XForms.DragStartMode.None;

                // The confirm/cancel stack is hidden on both entering and leaving reorder mode.
                // btnReordenar_Clicked sets this property first and only then shows the stack, so
                // that order must stay.
                StkBtnsOrdenar.IsVisible = false;
                // The new-task button appears only outside reorder mode, inside a task list, and
                // when the TAREFA permission grants both Criar and Editar.
                BtnNovo.IsVisible = (!value && EstaEmTarefas && Permissao.Criar && Permissao.Editar);
                OnPropertyChanged("ModoReordenacao");
            }
        }

        public bool Sincronizando
        {
            get { return Sincronizando_; }
            set
            {
                Sincronizando_ = value;
                // Raises no PropertyChanged; it only shows or removes the sync popup.
                MostrarPopUp(value);
            }
        }

        /// <summary>
        /// The Tipo 100 unit the user last entered. It is passed to TarefaPrincipalPage as the
        /// parent of a new task.
        /// </summary>
        public Unidade UnidadeAtual { get; set; }

        /// <summary>
        /// The user's permission entry for the "TAREFA" screen, or null when there is none.
        /// </summary>
        Permissao Permissao { get; set; }

        MasterDetailPage MDPage { get; set; }

        public string ConsultaTxt => LangHelperPCL.GetText("lblConsultas");

        public InicioPage(MasterDetailPage mdetail)
        {
            // The XAML elements must exist before AplicarConfigInicial touches stNavegacao and the
            // lists.
            InitializeComponent();
            AplicarConfigInicial();
            NavigationPage.SetBackButtonTitle(this, "");
            MapaNavegacao = new Dictionary<string, CalleRoLabel>();
            string sOsInfo = Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString() + ";" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Model + ";" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version + ";" + Plugin.DeviceInfo.CrossDeviceInfo.Current.AppVersion + ";" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Manufacturer + ";" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Id;


            // Takes the first entry whose Tela is "TAREFA". The result is null when the user has
            // no permission list or no such entry.
            Permissao = App.UsuarioLogado.Permissoes != null ? App.UsuarioLogado.Permissoes.Where(x => x.Tela == "TAREFA").FirstOrDefault() : null;

            // Records the logged-in user's name only when no last user has been stored yet, so an
            // existing value is never overwritten here.
            if (DependencyService.Get<ISalvaUsuario>().BuscarUltimoUsuario() == null)
                DependencyService.Get<ISalvaUsuario>().SalvarUltimoUsuario(App.UsuarioLogado.UserName);

            //Ajuste de ContenView Colhimento da camada NavigationPage.
            #region
            if (Device.RuntimePlatform == Device.iOS)
            {
                var larguraTela = Convert.ToInt32(Application.Current.MainPage.Width);
                var alturaTela = Convert.ToInt32(Application.Current.MainPage.Height);
                // Only when the main page measures exactly 375 by 812 is the safe-area setting
                // turned off for this page.
                if (larguraTela == 375 && alturaTela == 812)
                {                    
                    Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), false);
                }

            }
            #endregion

            // Kept so Menu_Clicked can open the master pane.
            MDPage = mdetail;

        }

        /// <summary>
        /// Reloads the unit cache. With an empty breadcrumb it shows the level-1 units. If a Tipo
        /// 100 unit is current, it refreshes that unit's tasks. In any other case the lists are
        /// left as they are. Used by the constructor and after a sync finishes.
        /// </summary>
        public void AplicarConfigInicial()
        {
            UnidadeAuxiliar.TodasUnidades = UnidadeRepository.Get();
            if (stNavegacao.Children.Count == 0)
            {
                var ListaPrimeiroNivel = UnidadeAuxiliar.TodasUnidades.Where(x => x.Nivel == 1).ToList();
                AtualizarLista(ListaPrimeiroNivel, false);
            }
            else if (UnidadeAtual != null && UnidadeAtual.Tipo == 100)
            {
                var UnidadesAtual = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == UnidadeAtual.OID).ToList();
                AtualizarLista(UnidadesAtual, true);
            }
        }

        /// <summary>
        /// Fills either the task list or the unit list from a copy of UnidadesAtuais and makes only
        /// that list visible. It never hides the other list; the callers hide both lists before
        /// navigating.
        /// </summary>
        public void AtualizarLista(List<Unidade> UnidadesAtuais, bool ComTarefas)
        {
            if (ComTarefas)
            {
                ListaTarefas = new List<Unidade>(UnidadesAtuais);
                EstaEmTarefas = true;
                lvTarefas.IsVisible = true;
            }
            else
            {
                ListaUnidades = new ObservableCollection<Unidade>(UnidadesAtuais);
                EstaEmTarefas = false;
                LvUnidades.IsVisible = true;
            }
            // The reorder button needs the same two permissions as creating a task. Permissao is
            // null when the user has no "TAREFA" entry, and the button then stays hidden.
            btnReordenar.IsVisible = (ComTarefas && Permissao != null && Permissao.Editar && Permissao.Criar);
        }

        /// <summary>
        /// Joins the breadcrumb label texts, each followed by a space. Labels "A" and "B" give "A B
        /// " with a trailing space; an empty breadcrumb gives "". Callers store the result in the
        /// static Unidade.Hierarquia before opening task pages.
        /// </summary>
        string GetHierarquia()
        {
            string sHierarquia = "";
            foreach (var oStack in stNavegacao.Children)
            {
                if (oStack is CalleRoLabel)
                {
                    sHierarquia += ((CalleRoLabel)oStack).Text + " ";
                }

            }
            return sHierarquia;
        }

        /// <summary>
        /// Builds the context-menu item for a unit. The OID goes as a string into both ClassId and
        /// CommandParameter, and Consultas_Clicked reads it back from CommandParameter.
        /// </summary>
        MenuItem RetornarMenuConsulta(int OID)
        {
            MenuItem OpcaoConsulta = new MenuItem()
            {

                Text = ConsultaTxt,
                ClassId = OID.ToString(),
                CommandParameter = OID.ToString()
            };
            OpcaoConsulta.Clicked += Consultas_Clicked;
            return OpcaoConsulta;
        }

        CalleRoLabel GetNewLabel(Unidade e)
        {

            // EstuturaEmpresa keeps the unit on the label, so OnBackButtonPressed can find the
            // previous level from the breadcrumb alone.
            CalleRoLabel label = new CalleRoLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = e.TextoNavegacao,
                FontFamily = "Arial",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                EstuturaEmpresa = e
            };

            // Adiciona o tap aos labels criados
            TapGestureRecognizer labelTapGesture = new TapGestureRecognizer();
            // Tapping a breadcrumb hides both lists and BtnNovo and shows the spinner. It then
            // navigates in the background through ItemClicado, which reaches UnidadeClicada and
            // cuts the breadcrumb back to this label.
            labelTapGesture.Tapped += (s, ee) => {
                BtnNovo.IsVisible = false;
                LvUnidades.IsVisible = false;
                lvTarefas.IsVisible = false;
                loadingGrid.IsVisible = true;

                Task.Run(() =>
                {
                    ItemClicado(e);
                });
            };

            label.GestureRecognizers.Add(labelTapGesture);
            return label;
        }

        public async void Menu_Clicked(object sender, System.EventArgs e)
        {
            // Opens the master pane of the MasterDetailPage given to the constructor.
            MDPage.IsPresented = true;
        }

        /// <summary>
        /// Keeps a cell's context menu in line with the Tipo stored in its Tag. Task cells (Tag
        /// "1") lose their first action, and other cells get a Consultas item when they have none.
        /// The first action's ID is then rewritten from the cell's current ClassId, so the menu
        /// follows whatever unit the cell shows now. Any exception is swallowed.
        /// </summary>
        private void ViewCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var o = sender as ViewCellInicioPage;
                if (o != null)
                {
                    var ID = o.ClassId;
                    var Tipo = o.Tag;
                    if (!string.IsNullOrEmpty(ID) && !string.IsNullOrEmpty(Tipo))
                    {
                        if (Tipo == "1" && o.ContextActions.Count > 0)
                        {
                            o.ContextActions.Remove(o.ContextActions[0]);
                        }
                        else if (o.ContextActions.Count == 0 && Tipo != "1")
                        {
                            // Convert.ToInt32 throws on a non-numeric ClassId; that error ends in
                            // the empty catch below.
                            o.ContextActions.Add(RetornarMenuConsulta(Convert.ToInt32(ID)));
                        }
                    }
                    if (o.ContextActions.Count > 0)
                    {
                        var Menu = o.ContextActions[0];
                        Menu.CommandParameter = ID;
                        Menu.ClassId = ID;
                    }

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads the unit ID from the clicked menu item and hands it to AbrirOpcao. A sender that
        /// is not a MenuItem produces an alert instead.
        /// </summary>
        void Consultas_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                var o = sender as MenuItem;
                if (o != null)
                {
                    var ID = o.CommandParameter.ToString();

                    AbrirOpcao(ID);
                }
                else
                {
                    throw new Exception("Nao foi possivel encontrar a unidade selecionada. Favor tente mais tarde");
                }
            }
            catch (Exception my)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), my.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Requires an internet connection, then offers one option in an action sheet. Only
        /// choosing the risk-factor option pushes GraficosTabbedPage for the given unit ID;
        /// cancelling or dismissing the sheet does nothing.
        /// </summary>
        public async void AbrirOpcao(String IDUnidade)
        {

            try
            {
                InternetAuxiliar.CheckarConexao();
                // App.Internet is read right after the connection check above.
                if (!App.Internet)
                {
                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MsgAcessoInternet"),
                        LangHelperPCL.GetText("BotaoAlerta"));
                }
                else
                {
                    string sAcao = await DisplayActionSheet(LangHelperPCL.GetText("lblOpcoes"), LangHelperPCL.GetText("lblCancelar"), null, LangHelperPCL.GetText("lblFator_Risco"));
                    if (sAcao == LangHelperPCL.GetText("lblFator_Risco"))
                    {
                        #region FR
                        GraficosTabbedPage p = new GraficosTabbedPage(IDUnidade);
                        await Navigation.PushAsync(p);
                        #endregion
                    }
                }
            }
            catch (Exception Teste)
            {
                await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Teste.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }

        }

        /// <summary>
        /// Builds TarefaPrincipalPage off the UI thread, with UnidadeAtual as the parent and the
        /// breadcrumb path stored in Unidade.Hierarquia. It then pushes the page on the UI thread
        /// and subscribes NovaTarefaCriada to the page's save event.
        /// </summary>
        private void NovaTarefa_Clicked(object sender, System.EventArgs e)
        {
            BtnNovo.IsVisible = false;
            loadingGrid.IsVisible = true;

            Task.Run(() =>
            {
                Unidade.Hierarquia = GetHierarquia();
                TarefaPrincipalPage Pagina = new TarefaPrincipalPage(UnidadeAtual);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Pagina.EventoBotaoSalvar += NovaTarefaCriada;
                    NavigationPage.SetBackButtonTitle(Pagina, "");
                    await Navigation.PushAsync(Pagina);
                    loadingGrid.IsVisible = false;
                    BtnNovo.IsVisible = true;
                });
            });
        }

        /// <summary>
        /// Expects the sender to be the saved Unidade. It reloads the repository and shows all
        /// units sharing that unit's Superior as the task list. Any other sender leaves
        /// UnidadeCriada null, and the resulting exception is shown as an alert.
        /// </summary>
        void NovaTarefaCriada(object sender, System.EventArgs e)
        {
            try
            {
                Unidade UnidadeCriada = sender as Unidade;
                UnidadeAuxiliar.TodasUnidades = UnidadeRepository.Get();
                var UnidadeAtuais = UnidadeAuxiliar.TodasUnidades.Where(a => a.Superior == UnidadeCriada.Superior).ToList();
                AtualizarLista(UnidadeAtuais, true);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Runs on the UI thread once a sync ends. When the server is in maintenance or permissions
        /// changed, the matching popup is shown and the unit list stays disabled. Otherwise the
        /// page is re-enabled and reloaded through AplicarConfigInicial.
        /// </summary>
        void Handle_SyncFininshed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Sincronizando = false;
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
                    this.BackgroundColor = Color.White;
                    LvUnidades.IsEnabled = true;
                    AplicarConfigInicial();
                }
            });
        }

        /// <summary>
        /// Undoes what Handle_StartSyncEvent set, without reloading any data.
        /// </summary>
        void Handle_OnError()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.BackgroundColor = Color.White;
                LvUnidades.IsEnabled = true;
                App.Sincronizando = false;
            });
        }

        /// <summary>
        /// Marks the app as syncing and blocks taps on the unit list until the sync finishes or
        /// fails.
        /// </summary>
        void Handle_StartSyncEvent()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Sincronizando = true;
                this.LvUnidades.IsEnabled = false;
            });
        }

        void Sync_TapBotaoInfo()
        {
            LogErrosSyncPage p = new LogErrosSyncPage();
            Navigation.PushAsync(p);
        }

        /// <summary>
        /// Hides the list and shows the spinner at once, then runs ItemClicado off the UI thread.
        /// An error is shown in an alert and the spinner is hidden.
        /// </summary>
        private void lvUnidades_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            BtnNovo.IsVisible = false;
            LvUnidades.IsVisible = false;
            loadingGrid.IsVisible = true;
            // The tapped item is read on the UI thread before the background task starts.
            var obj = (Unidade)e.Item;
            Task.Run(() =>
            {
                try
                {
                    if (obj == null)
                        return;
                    ItemClicado(obj);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        loadingGrid.IsVisible = false;
                    });
                }
                catch (Exception error)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro:" + error.Message, LangHelperPCL.GetText("BotaoAlerta"));
                        loadingGrid.IsVisible = false;
                    });
                }
            });
        }

        private void lvTarefas_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Only record rows navigate; taps on other row kinds, such as headers, are ignored.
            if (e.ItemType != Syncfusion.ListView.XForms.ItemType.Record) return;

            loadingGrid.IsVisible = true;
            var obj = (Unidade)e.ItemData;

            Task.Run(() =>
            {
                try
                {
                    if (obj == null)
                        return;
                    ItemClicado(obj);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        loadingGrid.IsVisible = false;
                    });
                }
                catch (Exception error)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "Aconteceu um erro:" + error.Message, LangHelperPCL.GetText("BotaoAlerta"));
                        loadingGrid.IsVisible = false;
                    });
                }
            });
        }

        /// <summary>
        /// Runs on a background thread. A Tipo 100 unit becomes UnidadeAtual and shows BtnNovo when
        /// the user may create. A Tipo 1 task keeps the current unit. Any other type hides BtnNovo
        /// and clears UnidadeAtual. Tasks then open their page; everything else drills down and
        /// makes the breadcrumb visible.
        /// </summary>
        private void ItemClicado(Unidade obj)
        {
            if (obj.Tipo == 100)
            {
                UnidadeAtual = obj;
                if (Permissao != null && Permissao.Criar)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BtnNovo.IsVisible = true;
                    });
                }

            }
            else if (obj.Tipo != 100 && obj.Tipo != 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    BtnNovo.IsVisible = false;
                    UnidadeAtual = null;
                });
            }

            if (obj.Tipo == 1)
            {
                // The handlers never read their sender, so a plain object is passed.
                TarefaClicada(new object(), new MenuInicialEventArgs { Estrutura = obj });
            }
            else
            {
                UnidadeClicada(new object(), new MenuInicialEventArgs { Estrutura = obj });
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!ScrollViewControles.IsVisible)
                        ScrollViewControles.IsVisible = true;
                });
            }
        }

        /// <summary>
        /// Opens ListaMapeamentos for a Tipo 1 task, with the breadcrumb path. Its OnAtualizar
        /// callback receives the parent ID and refreshes the task list from the cached
        /// TodasUnidades, without reloading the repository.
        /// </summary>
        void TarefaClicada(object sender, MenuInicialEventArgs e)
        {
            try
            {
                if (e.Estrutura.Tipo == 1)
                {
                    string sHierarquia = GetHierarquia();
                    var Tarefa = e.Estrutura as Unidade;
                    Unidade.Hierarquia = sHierarquia;
                    ListaMapeamentos Pagina = new ListaMapeamentos(Tarefa, sHierarquia);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Pagina.OnAtualizar += ((int UnidadePai) =>
                        {
                            var UnidadesAtual = UnidadeAuxiliar.TodasUnidades.Where(a => a.Superior == UnidadePai).ToList();
                            AtualizarLista(UnidadesAtual, true);
                        });
                        Navigation.PushAsync(Pagina);

                    });
                }
            }
            catch (Exception err)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    loadingGrid.IsVisible = false;
                    // The error is shown in an alert on the UI thread.
                    DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), err.Message, LangHelperPCL.GetText("BotaoAlerta"));
                });
            }
        }

        /// <summary>
        /// Updates the breadcrumb, then shows the children of the clicked unit, as tasks when it is
        /// Tipo 100. A unit already in MapaNavegacao reuses its label; a new one gets a label from
        /// GetNewLabel, which is added to both the stack and the map. Finally the view scrolls to
        /// the label and the spinner is hidden.
        /// </summary>
        void UnidadeClicada(object sender, MenuInicialEventArgs e)
        {
            CalleRoLabel labelExistente = new CalleRoLabel()
            {
                TextColor = Color.Black
            };

            // Children are shown as tasks only for a Tipo 100 unit.
            bool AtualizarListaComTarefas = (e.Estrutura.Tipo == 100) ? true : false;


            if (MapaNavegacao.TryGetValue(e.Estrutura.TextoNavegacao, out labelExistente))
            {
                // IndexOf gives -1 when the mapped label was removed from the stack, for example
                // by the back button. indexMenuSelecionado is then 0, and the else branch appends
                // the label again.
                int indexMenuSelecionado = stNavegacao.Children.IndexOf(labelExistente) + 1;

                // The first breadcrumb was tapped: the stack is rebuilt with just that label.
                if (indexMenuSelecionado == 1)
                {
                    var UnidadesAtual = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == e.Estrutura.OID).ToList();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AtualizarLista(UnidadesAtual, AtualizarListaComTarefas);
                        stNavegacao.Children.Clear();
                        stNavegacao.Children.Add(labelExistente);
                    });
                }

                // Example: breadcrumb [A, B, C] and tap B. IndexOf is 1, so indexMenuSelecionado
                // is 2, and the loop removes index 2 only, leaving [A, B].
                if (indexMenuSelecionado > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            for (int i = stNavegacao.Children.Count - 1; i >= indexMenuSelecionado; i -= 1)
                                stNavegacao.Children.RemoveAt(i);
                        }
                        );
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        stNavegacao.Children.Add(labelExistente);
                    });
                }
            }
            else
            {
                CalleRoLabel label = GetNewLabel(e.Estrutura);
                labelExistente = label;

                Device.BeginInvokeOnMainThread(() =>
                {
                    stNavegacao.Children.Add(label);
                    // The map is updated on the UI thread together with the stack, so both change
                    // at the same moment.
                    MapaNavegacao.Add(e.Estrutura.TextoNavegacao, label);
                });
            }

            var UnidadesAtuais = UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == e.Estrutura.OID).ToList();
            Device.BeginInvokeOnMainThread(() =>
            {
                AtualizarLista(UnidadesAtuais, AtualizarListaComTarefas);
                this.ScrollViewControles.ScrollToAsync(labelExistente, ScrollToPosition.End, true);
                loadingGrid.IsVisible = false;
            });

        }

        void ClasseRisco_ItemClick(object obj, System.EventArgs e)
        {
            // The tapped label's Tag carries the mapping result, including its count, unit and
            // type.
            var ResultadoMap = (obj as CalleRoLabel).Tag as CalleRo.Domain.Entidades.ResultadoMapeamentoUnidade;
            // With results, the consultation page is built in the background and pushed on the UI
            // thread. With a count of zero, the unit is looked up by OID and type and handled like
            // a tap, but ItemClicado then runs on the UI thread.
            if (ResultadoMap.Qtde > 0)
            {
                loadingGrid.IsVisible = true;
                Task.Run(() =>
                {
                    ConsultaMapeamentoPage Page = new ConsultaMapeamentoPage(ResultadoMap);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(Page);
                        loadingGrid.IsVisible = false;
                    });
                });

            }
            else
            {
                Unidade Estrutura = UnidadeRepository.RetornarPorOIDeTipo(ResultadoMap.Unidade, ResultadoMap.Tipo);
                ItemClicado(Estrutura);
            }
        }

        private void btnReordenar_Clicked(object sender, System.EventArgs e)
        {
            // Reordering starts only when there is at least one task.
            if (ListaTarefas == null || ListaTarefas.Count == 0) return;
            ModoReordenacao = true;
            btnReordenar.IsVisible = false;
            StkBtnsOrdenar.IsVisible = true;
            StkBtnsOrdenar.IsVisible = true;
        }

        private void BtnCancelarReordenacao_Clicked(object sender, System.EventArgs e)
        {
            // Reassigning a copy re-sorts by the stored SequenciaExibicao and Descricao, so the
            // list is shown again in its saved order.
            ListaTarefas = new List<Unidade>(ListaTarefas);
            ModoReordenacao = false;
            btnReordenar.IsVisible = true;
        }

        /// <summary>
        /// Numbers the tasks 1..n in the order ListaTarefas currently has. For example, [C, A, B]
        /// gives C=1, A=2, B=3. It then saves either through the server or locally, depending on
        /// the last known App.Internet value. Errors are shown with MostrarMensagem.
        /// </summary>
        private void BtnConfirmarReordenacao_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                foreach (var Unidade in ListaTarefas)
                {
                    Unidade.SequenciaExibicao = (this.ListaTarefas.IndexOf(Unidade) + 1);
                }

                if (App.Internet)
                    SincronizarComInternet();
                else
                    SincronizarSemInternet();
            }
            catch (Exception err)
            {
                MostrarMensagem(err.Message);
            }
        }

        /// <summary>
        /// Shows the sync popup and sends the sequence list from a background task. Reorder mode is
        /// left on here; it ends only in SS_SyncIndividualFinish or SS_SyncIndividualErro.
        /// </summary>
        private async void SincronizarComInternet()
        {
            Sincronizando = true;
            await Task.Run(() =>
            {
                SyncService Sincronizador = new SyncService();
                Sincronizador.SyncIndividualFinish += SS_SyncIndividualFinish;
                Sincronizador.SyncIndividualErro += SS_SyncIndividualErro;

                List<CalleRo.Domain.Entidades.UnidadeSequencia> ListSeq = new List<CalleRo.Domain.Entidades.UnidadeSequencia>();

                foreach (var Item in ListaTarefas)
                {
                    ListSeq.Add(new CalleRo.Domain.Entidades.UnidadeSequencia
                    {
                        OID = (Item.OID == 0) ? Item.MobileID : Item.OID.ToString(),
                        Tipo = "1",
                        Sequencia = Item.SequenciaExibicao
                    });
                }
                Sincronizador.SincronismoIndividualUnidadeSequencia(ListSeq);
            });
        }

        /// <summary>
        /// Offline path: saves each task's new sequence in the repository and stores matching
        /// sequence entries with Enviado set to false. It then leaves reorder mode at once.
        /// </summary>
        private void SincronizarSemInternet()
        {
            List<CalleRo.Domain.Entidades.UnidadeSequencia> ListSeq = new List<CalleRo.Domain.Entidades.UnidadeSequencia>();

            foreach (var Item in ListaTarefas)
            {
                ListSeq.Add(new CalleRo.Domain.Entidades.UnidadeSequencia
                {
                    OID = (Item.OID == 0) ? Item.MobileID : Item.OID.ToString(),
                    Tipo = "1",
                    Sequencia = Item.SequenciaExibicao,
                    Enviado = false
                });
                UnidadeRepository.AlterarSequenciaUpdate(Item);
            }

            //Cria uma lista semelhante as que vem do servidor
            UnidadeSequenciaRepository.InserirOuAlterar(ListSeq);

            ModoReordenacao = false;
            btnReordenar.IsVisible = true;
        }

        /// <summary>
        /// Called by SyncService when the sequence upload completes. Each returned sequence is
        /// copied onto the task whose OID string or MobileID matches it. The list is saved, then
        /// redrawn on the UI thread, where the popup and reorder mode are closed. Payloads that are
        /// not a sequence list are ignored.
        /// </summary>
        private void SS_SyncIndividualFinish(object Obj)
        {
            try
            {
                if (Obj is List<CalleRo.Domain.Entidades.UnidadeSequencia> )
                {
                    foreach (var Seq in (List<CalleRo.Domain.Entidades.UnidadeSequencia>)Obj)
                    {
                        // A returned entry that matches no task makes FirstOrDefault return null.
                        // The exception that follows is handled by the catch below, which closes
                        // the popup.
                        ListaTarefas.Where(x => x.OID.ToString() == Seq.OID || x.MobileID == Seq.OID).FirstOrDefault().SequenciaExibicao = Seq.Sequencia;
                    }             
                    UnidadeRepository.InserirOuAlterar(new List<Unidade>(ListaTarefas));
                    // Only the first entry carrying a message is checked, and only the message
                    // "NOTSYNCED" produces a notice.
                    var UnidadeErro = (from temp in (List<CalleRo.Domain.Entidades.UnidadeSequencia>)Obj where !string.IsNullOrEmpty(temp.Message) select temp).FirstOrDefault();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ListaTarefas = new List<Unidade>(ListaTarefas);
                        if (UnidadeErro != null && UnidadeErro.Message == "NOTSYNCED")
                            MostrarMensagem(LangHelperPCL.GetText("txtTarefasNaoSequenciadas"));
                        Sincronizando = false;
                        ModoReordenacao = false;
                        btnReordenar.IsVisible = true;
                    });
                }

            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MostrarMensagem(ex.Message);
                    Sincronizando = false;
                    ModoReordenacao = false;
                    btnReordenar.IsVisible = true;
                });
            }
        }

        /// <summary>
        /// Called by SyncService on failure. It closes the popup. A non-empty error list is stored
        /// in App.ErrorMessage and shown on LogErrosSyncPage; otherwise the single message is shown
        /// in an alert.
        /// </summary>
        private void SS_SyncIndividualErro(string Mensagem, List<string> ErrosRetorno)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Sincronizando = false;
                        if (ErrosRetorno.Count > 0)
                        {
                            App.ErrorMessage = ErrosRetorno.Select(x => new SyncErrorResult(LangHelperPCL.GetText("TituloAlerta"), x)).ToList();
                            this.Navigation.PushAsync(new LogErrosSyncPage());
                        }
                        else
                        {
                            DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("BotaoAlerta"));
                        }

                    }
                    catch (Exception err)
                    {
                        DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), err.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    }

                });
            }
            catch (Exception err)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), err.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// Clearing before adding keeps at most one popup in the stack. Hiding it also clears the
        /// stack, which drops the animated frame.
        /// </summary>
        public void MostrarPopUp(bool mostrar)
        {
            if (mostrar)
            {
                stackPopUpFrame.Children.Clear();
                // Removes every period from the localized "syncing" text before using it as the
                // title.
                string Titulo = LangHelperPCL.GetText("lblSyncing").Replace(".", "");
                CalleRoPopUpFrame popUp = new CalleRoPopUpFrame(Titulo, new string[] { "uploadcloud.png", "downloadcloud.png" }, true)
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                popUp.AnimarPopUp();
                stackPopUpFrame.Children.Add(popUp);
                stackPopUpFrame.IsVisible = true;
            }
            else
            {
                stackPopUpFrame.IsVisible = false;
                stackPopUpFrame.Children.Clear();
            }
        }
        public void MostrarMensagem(string Mensagem)
        {
            // The alert is not awaited, and its button text comes from the login OK key.
            DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), Mensagem, LangHelperPCL.GetText("LOGIN_BOTAOOK"));
        }

        private void lvTarefas_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            // The cache is reloaded here because OnDisappearing sets it to null while other pages
            // are on top.
            UnidadeAuxiliar.TodasUnidades = UnidadeRepository.Get();
            base.OnAppearing();
        }

        /// <summary>
        /// Always returns true, so the system back action never leaves this page. In reorder mode
        /// it cancels the reordering. With one breadcrumb it returns to the level-1 units. With
        /// more, it re-clicks the unit of the second-to-last label in the background: [A, B, C]
        /// re-clicks B, and UnidadeClicada trims the breadcrumb to [A, B].
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (ModoReordenacao && EstaEmTarefas)
                {
                    BtnCancelarReordenacao_Clicked(btnCancelar, new System.EventArgs());
                    return true;
                }
                else
                {
                    if (stNavegacao.Children.Count() > 0)
                    {
                        LvUnidades.IsVisible = false;
                        lvTarefas.IsVisible = false;

                        if (stNavegacao.Children.Count() == 1 && ScrollViewControles.IsVisible)
                        {
                            var ListaPrimeiroNivel = UnidadeAuxiliar.TodasUnidades.Where(x => x.Nivel == 1).ToList();
                            AtualizarLista(ListaPrimeiroNivel, false);
                            ScrollViewControles.IsVisible = false;
                            stNavegacao.Children.Clear();
                        }
                        else if (stNavegacao.Children.Count() > 1)
                        {
                            // A last-but-one child that is not a CalleRoLabel makes this line
                            // throw, and the error is logged by the catch below.
                            var UnidadePassada = (stNavegacao.Children[stNavegacao.Children.Count - 2] as CalleRoLabel).EstuturaEmpresa;
                            if (UnidadePassada != null)
                            {
                                loadingGrid.IsVisible = true;
                                Task.Run(() =>
                                {
                                    ItemClicado(UnidadePassada);
                                });
                            }
                        }
                    }
                }

            }
            catch (Exception err)
            {
                LogAuxiliar.InserirErro(err, "InicioPage(OnBackButtonPressed)");
            }

            return true;
        }

        protected override void OnDisappearing()
        {
            loadingGrid.IsVisible = false;
            base.OnDisappearing();
            // Drops the shared cache while the page is hidden; OnAppearing loads it again.
            UnidadeAuxiliar.TodasUnidades = null;
        }
    }
}
