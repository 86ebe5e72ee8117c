/*
 * Builds an editing page for control measures: for each control configuration it draws a colored
 * category block with a fixed number of rows, and each row has a control picker, a quality badge
 * and a remove button. Each row is a CalleRoStackLayoutComum kept in ListaCombosControle, and its
 * Tag holds the pending MedidaControle. Picker and quality choices go through
 * TrocarMedidaControleAtual, which creates or updates that Tag. The hardware back button and
 * imgVoltar both run SalvarControles, which validates the tagged measures and either shows an
 * alert or raises SalvarClicado and pops the page.
 */
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.MapeamentoTab
{
    public partial class ControleMapPage : ContentPage
    {
        int OIDAvaliacao { get; set; }
        string Mobileavaliacao { get; set; }
        /// <summary>
        /// The quality badge tapped most recently. BtnQualidadeTap_Tapped sets it and
        /// Page_ItemSelecionado reads it, so only one quality choice can be pending at a time.
        /// </summary>
        CalleRoLabelBorder LabelSelecionado { get; set; }
        public delegate void SalvarClicadoDelegate(List<MedidaControle> MedidaControles);
        /// <summary>
        /// Raised with every tagged measure, including persisted ones soft-deleted with GCRecord
        /// "1", or with an empty list when no row has a measure.
        /// </summary>
        public event SalvarClicadoDelegate SalvarClicado;
        /// <summary>
        /// Every row built by ModelarPagina, in build order. Handlers find a row by its ClassId
        /// here, and saving reads the measures from the rows' Tags.
        /// </summary>
        List<CalleRoStackLayoutComum> ListaCombosControle { get; set; }

        public ControleMapPage(int OIDAvaliacao, string MobileAvaliacao)
        {
            InitializeComponent();
            ConfigInicial();
            this.OIDAvaliacao = OIDAvaliacao;
            this.Mobileavaliacao = MobileAvaliacao;
            // Only configurations whose category is among those returned for the flags (true,
            // false, false) get blocks; existing measures for the evaluation pre-fill the rows.
            List<int> CategoriasSELSAVIO = CategoriasControleRepository.RetornarCategoriaControleTipo(true, false, false).Select(x => x.OID).ToList();
            List<ControleConfiguracao> LstControleConfiguracaoSELSAVIO = ConfiguracaoControleRepository.GetControles().Where(x => CategoriasSELSAVIO.Contains(x.Categoria)).ToList();
            var LstControlesAvaliacao = MedidaControleRepository.GetMedidaControleParaControleMapPage(OIDAvaliacao, MobileAvaliacao);
            ModelarPagina(LstControleConfiguracaoSELSAVIO, LstControlesAvaliacao);
        }

        /// <summary>
        /// With this constructor OIDAvaliacao stays 0 and Mobileavaliacao stays null, so
        /// RetornarOIDAvaliacao returns "0" and edited measures get a null Avaliacao.
        /// </summary>
        public ControleMapPage(List<MedidaControle> Controles)
        {
            InitializeComponent();
            ConfigInicial();
            List<int> CategoriasSELSAVIO = CategoriasControleRepository.RetornarCategoriaControleTipo(true, false, false).Select(x => x.OID).ToList();
            List<ControleConfiguracao> LstControleConfiguracaoSELSAVIO = ConfiguracaoControleRepository.GetControles().Where(x => CategoriasSELSAVIO.Contains(x.Categoria)).ToList();
            ModelarPagina(LstControleConfiguracaoSELSAVIO, Controles);
        }

        private void ConfigInicial()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            ListaCombosControle = new List<CalleRoStackLayoutComum>();
            // An empty back-button title on this page affects the back button shown on pages
            // pushed over it, such as the quality list.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        public void ModelarPagina(List<ControleConfiguracao> Configuracoes, List<MedidaControle> Controles)
        {
            // 0 or 1, toggled after each configuration so neighbouring category blocks alternate
            // between the two background colors.
            int CorCont = 0;
            foreach (var Configuracao in Configuracoes)
            {
                StackLayout STKCategoria = RetornarStackControleCategoria(CorCont);
                var Cat = CategoriasControleRepository.GetCategorias(Configuracao.Categoria);
                CalleRoLabel LabelCategoria = RetornarLabelCategoria(Configuracao);
                // The icon path is the platform root folder from IDisco joined with the category's
                // NomeImagem.
                Image ImgCategoria = new Image()
                {
                    Source = DependencyService.Get<Dependency.IDisco>().RetornarPastaRaiz() + "/" + Cat.NomeImagem,
                    HeightRequest = 40,
                    WidthRequest = 40,
                    HorizontalOptions = LayoutOptions.Start
                };
                StackLayout stackImagemLabel = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { ImgCategoria, LabelCategoria },
                    Padding = new Thickness(10, 0, 10, 0)
                };
                STKCategoria.Children.Add(stackImagemLabel);

                var LstControlesCategoria = ControleRepository.GetByCategoriaId(Configuracao.Categoria);
                // With Controles null, every row of the block starts empty.
                var ControlesDaCategoria = Controles != null ? Controles.Where(x => x.Categoria == Configuracao.Categoria).ToList() : null;
                for (int i = 0; i < Configuracao.Quantidade; i++)
                {
                    // The row stack, picker, quality badge and remove button all share this GUID
                    // as ClassId, which is how the event handlers find the row again.
                    string IdAtual = Guid.NewGuid().ToString();
                    // Row i is filled from the i-th measure of the category. For example,
                    // Quantidade 3 with two stored measures fills rows 0 and 1 and leaves row 2
                    // empty; measures past Quantidade get no row.
                    MedidaControle MedidaControlAtual = (ControlesDaCategoria != null) && (ControlesDaCategoria.Count > i) ? ControlesDaCategoria[i] : null;
                    #region Combo Control
                    CalleRoStackLayoutComum Stk_Combo = RetornarStackPicker(CorCont, IdAtual, MedidaControlAtual);
                    Grid Grid_Picker = RetornarPickerControle(MedidaControlAtual, LstControlesCategoria, IdAtual);
                    CalleRoLabelBorder Label_Qualidade = RetornarBotaoQualidade(MedidaControlAtual, IdAtual);
                    #endregion
                    Image BtnRemover = new Image();
                    BtnRemover.ClassId = IdAtual;
                    BtnRemover.WidthRequest = 30;
                    BtnRemover.HeightRequest = 30;
                    BtnRemover.Source = "img_remover_controle.png";
                    BtnRemover.HorizontalOptions = LayoutOptions.Start;
                    BtnRemover.AutomationId = "BtnRemoverControle";
                    TapGestureRecognizer ClickBotaoRemover = new TapGestureRecognizer();
                    ClickBotaoRemover.Tapped += ClickBotaoRemover_Tapped;
                    BtnRemover.GestureRecognizers.Add(ClickBotaoRemover);
                    Stk_Combo.Children.Add(Grid_Picker);
                    Stk_Combo.Children.Add(Label_Qualidade);
                    Stk_Combo.Children.Add(BtnRemover);
                    ListaCombosControle.Add(Stk_Combo); //Slava o combo na lista para pegar quando salvar
                    STKCategoria.Children.Add(Stk_Combo);
                    // The category stack is added to STKPai once, with its first row; with
                    // Quantidade 0 it is never added and the category header is not shown.
                    if (i == 0) AdicionarItensStackPai(STKCategoria);
                }
                // Toggles the color index: 0 becomes 1 and 1 becomes 0.
                CorCont = CorCont == 1 ? 0 : 1;
            }
        }

        public void AdicionarItensStackPai(StackLayout STKCategoria)
        {
            STKPai.Children.Add(STKCategoria);
        }

        public StackLayout RetornarStackControleCategoria(int NumeroCor)
        {
            // Index 0 gives #DCDCDC; any other value gives #f0f0f5.
            Color CorAtual = NumeroCor == 0 ? Color.FromHex("#DCDCDC") : Color.FromHex("#f0f0f5");
            return new StackLayout()
            {
                BackgroundColor = CorAtual,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5, 20, 0, 20),
                Margin = new Thickness(5, 10, 5, 0)
            };
        }

        public CalleRoStackLayoutComum RetornarStackPicker(int NumeroCor, string IDAtual, MedidaControle MedidaControleAtual)
        {
            Color CorAtual = NumeroCor == 0 ? Color.FromHex("#DCDCDC") : Color.FromHex("#f0f0f5");
            // A row is tagged only when a measure exists. Untagged rows are left out of saving
            // until TrocarMedidaControleAtual gives them a measure.
            if (MedidaControleAtual != null)
            {
                CalleRoStackLayoutComum Novo = new CalleRoStackLayoutComum()
                {
                    BackgroundColor = CorAtual,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    ClassId = IDAtual,
                    Tag = MedidaControleAtual,
                    Margin = new Thickness(5, 10, 5, 0)
                };
                return Novo;
            }
            else
            {
                CalleRoStackLayoutComum Novo = new CalleRoStackLayoutComum()
                {
                    BackgroundColor = CorAtual,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    ClassId = IDAtual,
                    Margin = new Thickness(5, 10, 5, 0)
                };
                return Novo;
            }
        }

        public Grid RetornarPickerControle(MedidaControle MedidaControleAtual, List<Controle> ControlesCategoriaAtual, string IDAtual)
        {
            // A measure with a non-empty GCRecord counts as removed, so its control is not looked
            // up and the picker starts with nothing selected.
            var ControleAtual = MedidaControleAtual != null && string.IsNullOrEmpty(MedidaControleAtual.GCRecord) ? ControleRepository.GetByControleId(MedidaControleAtual.Controle) : null;
            Grid grid = new Grid();

            //Pickar Atual
            CalleRoPicker Picker = new CalleRoPicker
            {
                ItemsSource = ControlesCategoriaAtual,
                Tag = ControleAtual,
                SelectedItem = ControleAtual,
                ClassId = IDAtual,
                ItemDisplayBinding = new Binding("Descricao"),
                HeightRequest = 35,
                //Acrescenta 20 da margem e 40 da imagem (Logo, Imagem e Mais 20 para Stack Externa
                WidthRequest = (Convert.ToInt32(Application.Current.MainPage.Width) - 110),
                ImageAlignment = ImageAlignment.Right,
                ImageHeight = 20,
                ImageWidth = 20,
                AutomationId = "Pk_Controle"
            };
            //Criando botão escondido para ter o evento tap (precisa ser sem texto no custom render !!!!)
            Button ClickBotaoPicker = new Button
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 35,
                WidthRequest = (Convert.ToInt32(Application.Current.MainPage.Width) - 110)
            };
            // Picker and button sit in the same grid cell, and the button is added last, so it
            // sits on top and takes the tap that opens the custom selection page.
            ClickBotaoPicker.Clicked += async (s, e) =>
            {
                // Takes the category from the first control; with an empty ControlesCategoriaAtual
                // there is nothing to pick, so the tap does nothing.
                if (ControlesCategoriaAtual == null || ControlesCategoriaAtual.Count == 0) return;
                int catogiaAtual = ControlesCategoriaAtual[0].Categoria;
                // Gathers the control IDs of every tagged row in this category, including this row
                // and removed rows, which keep their Tag and Controle.
                List<string> IDControlesJaSelecionados = ListaCombosControle.Where(x => x.Tag != null).Select(x => x.Tag as MedidaControle).Where(x => x.Categoria == catogiaAtual).Select(x => x.Controle.ToString()).ToList();

                // Joined with a trailing separator, e.g. controls 12 and 15 give "12;15;".
                string IDControlesEnviar = "";
                foreach (var item in IDControlesJaSelecionados)
                {
                    IDControlesEnviar = IDControlesEnviar + item + ";";
                }
                SelecaoControlePage SelecaoControle = new SelecaoControlePage(ControlesCategoriaAtual, IDControlesEnviar);
                await Navigation.PushModalAsync(SelecaoControle);
                //delay de teste para a troca de pages (muito rapido)
                await Task.Delay(150);
                // The controls are loaded only after the modal push and the short delay.
                SelecaoControle.CarregarControles();
                var valorRecebido = new Action<Mensageira, Controle>((Sender, ControleSelecionado) =>
                {
                    try
                    {
                        // The message carries its own Controle object, so the matching element of
                        // ItemsSource is found by OID. Setting SelectedItem fires
                        // Picker_SelectedIndexChanged, which writes the control into the row's
                        // measure. Errors here are ignored.
                        Picker.SelectedItem = ((List<Controle>)Picker.ItemsSource).Where(X => X.OID == ControleSelecionado.OID).FirstOrDefault();
                        Navigation.PopModalAsync();
                    }
                    catch (Exception)
                    {
                    }
                });
                // Unsubscribing first keeps exactly one handler for "ControleSelecionado", bound
                // to the picker tapped last. It stays subscribed after the selection until the
                // next tap replaces it.
                MessagingCenter.Unsubscribe<Mensageira, Controle>(App.Mensageira, "ControleSelecionado");
                MessagingCenter.Subscribe<Mensageira, Controle>(App.Mensageira, "ControleSelecionado", valorRecebido);
            };
            // The repository object is swapped for the matching ItemsSource element by OID; with
            // no match the picker shows no selection. This runs before SelectedIndexChanged is
            // attached, so the initial selection does not call TrocarMedidaControleAtual.
            Picker.SelectedItem = ControleAtual != null ? (((List<Controle>)Picker.ItemsSource).Where(X => X.OID == ControleAtual.OID).FirstOrDefault()) : null;
            Picker.SelectedIndexChanged += Picker_SelectedIndexChanged;
            grid.Children.Add(Picker);
            grid.Children.Add(ClickBotaoPicker);
            return grid;
        }

        public CalleRoLabelBorder RetornarBotaoQualidade(MedidaControle MedidaControleAtual, string IDAtual)
        {
            // The badge shows the quality's description and hex colors only for an active measure;
            // otherwise it is blank gray with black text.
            var QualidadeAtual = MedidaControleAtual != null && string.IsNullOrEmpty(MedidaControleAtual.GCRecord) ? QualidadeControleRepository.GetQualidadeById(MedidaControleAtual.Qualidade) : null;
            CalleRoLabelBorder Novo = new CalleRoLabelBorder
            {
                Text = QualidadeAtual != null ? QualidadeAtual.Descricao : "",
                HeightRequest = 30,
                WidthRequest = 30,
                CurvedBackgroundColor = QualidadeAtual != null ? Color.FromHex(QualidadeAtual.CorFundo) : Color.Gray,
                TextColor = QualidadeAtual != null ? Color.FromHex(QualidadeAtual.CorTexto) : Color.Black,
                Tag = QualidadeAtual,
                CurvedCornerRadius = 15,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                ClassId = IDAtual,
                AutomationId = "Btn_Qualidade"
            };
            TapGestureRecognizer Click = new TapGestureRecognizer();
            // Tapping the badge opens the quality list, and the result comes back through
            // Page_ItemSelecionado.
            Click.Tapped += BtnQualidadeTap_Tapped;
            Novo.GestureRecognizers.Add(Click);
            return Novo;
        }

        public CalleRoLabel RetornarLabelCategoria(ControleConfiguracao Categoria)
        {
            // A missing category gives an empty label instead of an exception.
            var Cat = CategoriasControleRepository.GetCategorias(Categoria.Categoria);
            return new CalleRoLabel
            {
                Text = Cat != null ? Cat.Descricao : "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CalleRoPicker Picker = sender as CalleRoPicker;
            Controle ControleAtual = Picker.SelectedItem as Controle;
            // A cleared picker gives a null control, which TrocarMedidaControleAtual ignores.
            TrocarMedidaControleAtual(Picker.ClassId, ControleAtual);
        }

        public string RetornarOIDAvaliacao()
        {
            // The server OID wins when positive; otherwise the mobile ID is used, and "0" when
            // that is empty too. OID 42 gives "42"; OID 0 with no mobile ID gives "0".
            return (OIDAvaliacao <= 0 ? (string.IsNullOrEmpty(Mobileavaliacao) ? "0" : Mobileavaliacao) : OIDAvaliacao.ToString());
        }

        public void RemoverControleQualidade(CalleRoStackLayoutComum STKCombo)
        {
            // Expects the row children in build order: picker grid at 0, quality badge at 1,
            // remove image at 2. Otherwise both stay null, and the exception that follows is shown
            // as an alert by ClickBotaoRemover_Tapped.
            Grid grdPai = STKCombo.Children.Count > 2 && STKCombo.Children[0] is Grid ? (Grid)STKCombo.Children[0] : null;
            CalleRoLabelBorder Quali = STKCombo.Children.Count > 2 && STKCombo.Children[1] is CalleRoLabelBorder ? (CalleRoLabelBorder)STKCombo.Children[1] : null;
            if (STKCombo.Tag != null)
            {
                // A measure known to storage (OID or MedidaControleId above 0) is kept and marked
                // with GCRecord "1" so saving still sends it. An unsaved one is dropped by
                // clearing the Tag, which leaves it out of the save.
                if (((MedidaControle)STKCombo.Tag).OID > 0 || ((MedidaControle)STKCombo.Tag).MedidaControleId > 0)
                {
                    ((MedidaControle)STKCombo.Tag).GCRecord = "1";
                }
                else
                {
                    STKCombo.Tag = null;
                }
            }
            CalleRoPicker ComboControle = grdPai.Children[0] as CalleRoPicker;
            // Clearing the selection fires SelectedIndexChanged with a null item, which
            // TrocarMedidaControleAtual ignores, so the soft-delete mark set above survives.
            ComboControle.SelectedItem = null;
            ComboControle.SelectedIndex = -1;
            ComboControle.Tag = null;
            Quali.Text = "";
            Quali.CurvedBackgroundColor = Color.Gray;
            Quali.Tag = null;
        }

        public void TrocarMedidaControleAtual(string IDAtual, object ObjAtual)
        {
            // A null object (a cleared picker or an empty quality choice) or an empty row ID
            // leaves the measure unchanged.
            if (!string.IsNullOrEmpty(IDAtual) && ObjAtual != null)
            {
                //Pegando o controle atual na lista
                var itemAtual = ListaCombosControle.Where(X => X.ClassId == IDAtual).FirstOrDefault();

                //Pega o MedidaControleCasoExista
                MedidaControle MedidaAtual = (MedidaControle)(itemAtual.Tag != null ? itemAtual.Tag : new MedidaControle());

                // If the measure was marked removed, its old control and quality are cleared, so
                // choosing again starts empty instead of bringing them back. A null GCRecord
                // counts as active and keeps them.
                MedidaAtual.Controle = !string.IsNullOrEmpty(MedidaAtual.GCRecord) ? 0 : MedidaAtual.Controle;
                MedidaAtual.Qualidade = !string.IsNullOrEmpty(MedidaAtual.GCRecord) ? 0 : MedidaAtual.Qualidade;
                // MobileID is assigned once and then kept. Clearing GCRecord below makes a removed
                // measure active again.
                MedidaAtual.MobileID = string.IsNullOrEmpty(MedidaAtual.MobileID) ? Guid.NewGuid().ToString() : MedidaAtual.MobileID;
                MedidaAtual.GCRecord = "";
                // Example: a removed measure with Controle 7 and Qualidade 3, where the user picks
                // control 9, ends as Controle 9 and Qualidade 0. Saving then reports code 2 until
                // a quality is chosen.
                MedidaAtual.Avaliacao = OIDAvaliacao > 0 ? OIDAvaliacao.ToString() : Mobileavaliacao;
                MedidaAtual.SYNC_DATE = DateTime.UtcNow.ToUniversalTime();

                // A quality choice sets only Qualidade; a control choice sets Controle and also
                // takes its Categoria.
                if (ObjAtual is QualidadesControle)
                {
                    MedidaAtual.Qualidade = ((QualidadesControle)ObjAtual).OID;
                }
                else if (ObjAtual is Controle)
                {
                    MedidaAtual.Controle = ((Controle)ObjAtual).OID;
                    MedidaAtual.Categoria = ((Controle)ObjAtual).Categoria;
                }

                itemAtual.Tag = MedidaAtual;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions. Navigation happens only
        /// here, so a validation alert keeps the user on the page.
        /// </summary>
        private async void SalvarControles()
        {
            loadingGrid.IsVisible = true;
            // Yields for 100 ms so the loading overlay can be drawn before the work starts.
            await Task.Delay(100);
            //Criar lista de controles
            List<CalleRoStackLayoutComum> ListaFiltrada = ListaCombosControle != null ? ListaCombosControle.Where(X => X.Tag != null).ToList() : null;
            List<MedidaControle> MedidaControles = ListaFiltrada != null ? ListaFiltrada.Select(X => ((MedidaControle)X.Tag)).ToList() : null;
            if (MedidaControles != null && MedidaControles.Count > 0)
            {
                int CodErro = VerificarErros(MedidaControles);
                if (CodErro == 1)
                {
                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MSGSemControleSelecionado"), LangHelperPCL.GetText("BotaoAlerta"));
                }
                else if (CodErro == 2)
                {
                    await DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), LangHelperPCL.GetText("MSGSemQualidadeSelecionado"), LangHelperPCL.GetText("BotaoAlerta"));

                }
                else
                {
                    // Soft-deleted measures are part of the list, so the subscriber receives
                    // removals too.
                    SalvarClicado?.Invoke(MedidaControles);
                    await Navigation.PopAsync();
                }
            }
            else
            {
                // With no tagged rows, the subscriber still gets an empty list before the page
                // closes.
                SalvarClicado?.Invoke(new List<MedidaControle>());
                await Navigation.PopAsync();
            }
            loadingGrid.IsVisible = false;
        }

        public int VerificarErros(List<MedidaControle> MedidaControles)
        {
            // Rows marked removed (GCRecord "1") are skipped. A quality without a control (code 1)
            // is checked before a control without a quality (code 2), so a list holding both cases
            // returns 1.
            var ExisteQualidadeSemControle = MedidaControles.Where(X => X.Qualidade > 0 && X.Controle == 0 && X.GCRecord != "1").FirstOrDefault();
            var ExisteControleSemQualidade = MedidaControles.Where(X => X.Controle > 0 && X.Qualidade == 0 && X.GCRecord != "1").FirstOrDefault();
            if (ExisteQualidadeSemControle != null)
            {
                return 1;
            }
            else if (ExisteControleSemQualidade != null)
            {
                return 2;
            }
            else
            {
                return 0;
            }
        }


        public void imgVoltar_Clicked(object sender, System.EventArgs e)
        {
            // Saving doubles as leaving the page; see SalvarControles.
            SalvarControles();
        }

        private void BtnQualidadeTap_Tapped(object sender, System.EventArgs e)
        {
            //Lista a selecao de qualidadesControle
            loadingGrid.IsVisible = true;
            // The qualities are read and the page is built off the UI thread. Only the event
            // hookup and the push run back on the main thread.
            Task.Run(() =>
            {
                List<QualidadesControle> ListaQualidades = QualidadeControleRepository.Get();
                LabelSelecionado = sender as CalleRoLabelBorder;
                ComboListPage Page = new ComboListPage(ListaQualidades);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Each tap creates a new ComboListPage, so each list page has a single
                    // handler.
                    Page.ItemSelecionado += Page_ItemSelecionado;
                    Navigation.PushAsync(Page, true);
                });
            });
        }

        void Page_ItemSelecionado(object sender, EvenArgs.ItemSelecionadoEventArgs e)
        {
            try
            {
                if (LabelSelecionado == null)
                {
                    // Shown to the user as an alert by the catch below.
                    throw new Exception("Erro Interno, favor enviar um ticket informando o numero 13256-00");
                }
                var Qualidade = e.ItemSelecionado as QualidadesControle;
                // A null selection resets the badge to blank gray and black, and the measure stays
                // unchanged.
                this.LabelSelecionado.Text = Qualidade != null ? Qualidade.Descricao : "";
                this.LabelSelecionado.CurvedBackgroundColor = Qualidade != null ? Color.FromHex(Qualidade.CorFundo) : Color.Gray;
                this.LabelSelecionado.TextColor = Qualidade != null ? Color.FromHex(Qualidade.CorTexto) : Color.Black;
                this.LabelSelecionado.Tag = Qualidade;
                TrocarMedidaControleAtual(this.LabelSelecionado.ClassId, Qualidade);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void ClickBotaoRemover_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                Image BtnRemoverControle = sender as Image;
                // The remove image carries the row's GUID, so it finds the same row the picker and
                // badge belong to.
                var StackSelecionada = ListaCombosControle.Where(x => x.ClassId == BtnRemoverControle.ClassId).FirstOrDefault();
                RemoverControleQualidade(StackSelecionada);
            }
            catch (Exception ex)
            {
                // Errors, including a missing row, appear as an alert instead of crashing the
                // page.
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation; SalvarControles pops the page
            // itself only after validation passes.
            SalvarControles();
            return true;
        }

        protected override void OnDisappearing()
        {
            // Hides the loading overlay when another page covers this one, e.g. the quality list
            // opened with it still showing.
            loadingGrid.IsVisible = false;
            base.OnDisappearing();
        }
    }
}
