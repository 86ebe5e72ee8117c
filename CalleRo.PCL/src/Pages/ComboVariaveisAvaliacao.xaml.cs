/*
 * Lets the user pick values, either for a list of evaluation variables or for a single
 * probability, severity or exposure time, and hands the result back to the page that opened it.
 * The constructor chooses the mode. The list constructor leaves VariaveisAtivas true and shows
 * LVItens. The other three call a Configurar method, which shows one button, subscribes to a
 * MessagingCenter reply and clears VariaveisAtivas. In every mode the choice itself is made on a
 * ComboListPage pushed on top: list mode hears back through that page's ItemSelecionado event, and
 * the single modes hear back through MessagingCenter. Leaving through Voltar or the back button
 * runs SalvarAlteracoes, which either raises ConcluidoClicado or broadcasts the single chosen
 * value.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    public partial class ComboVariaveisAvaliacao : ContentPage
    {
        #region Propriedades
        /// <summary>
        /// Sender for the messages SalvarAlteracoes broadcasts; the subscriptions made here use the
        /// shared App.Mensageira instead.
        /// </summary>
        Mensageira msg = new Mensageira();

        /// <summary>
        /// Raised by SalvarAlteracoes in list mode, carrying the page's bound list with any options
        /// picked here.
        /// </summary>
        public delegate void ConcluirDelegate(List<VariavelOpcaoAvaliacao> Lista);
        public event ConcluirDelegate ConcluidoClicado;

        private Probabilidade Probabilidade_;
        /// <summary>
        /// Current probability in probability mode, set by the constructor and replaced when a
        /// ProbabilidadeSelecionada message arrives; raising PropertyChanged lets bindings show the
        /// new choice.
        /// </summary>
        public Probabilidade Probabilidade
        {
            get
            {
                return Probabilidade_;
            }
            set
            {
                Probabilidade_ = value;
                OnPropertyChanged(nameof(Probabilidade));
            }
        }
        private Severidade Severidade_;
        /// <summary>
        /// Current severity in severity mode, replaced when a SeveridadeSelecionada message
        /// arrives.
        /// </summary>
        public Severidade Severidade
        {
            get
            {
                return Severidade_;
            }
            set
            {
                Severidade_ = value;
                OnPropertyChanged(nameof(Severidade));
            }
        }
        private TemposExposicao Exposicao_;
        /// <summary>
        /// Current exposure time in exposure mode, replaced when an ExposicaoSelecionadaComboPage
        /// message arrives.
        /// </summary>
        public TemposExposicao Exposicao
        {
            get
            {
                return Exposicao_;
            }
            set
            {
                Exposicao_ = value;
                OnPropertyChanged(nameof(Exposicao));
            }
        }
        /// <summary>
        /// True only in list mode; each Configurar method clears it, which makes SalvarAlteracoes
        /// broadcast a single value instead of raising ConcluidoClicado.
        /// </summary>
        public bool VariaveisAtivas = true;
        #endregion

        #region Construtores
        /// <summary>
        /// List mode binds the caller's list directly, so Page_ItemSelecionado edits the caller's
        /// own item objects, and the same list is what ConcluidoClicado hands back.
        /// </summary>
        public ComboVariaveisAvaliacao(List<VariavelOpcaoAvaliacao> Lista, string Titulo)
        {
            InitializeComponent();
            LBLTitulo.Text = Titulo;
            (On<iOS>()).SetUseSafeArea(false);
            //Carregar lista de variaveis
            LVItens.IsVisible = true;
            LVItens.ItemsSource = Lista;
        }
        /// <summary>
        /// Probability mode; ConfigurarProbabilidade sets the same title again.
        /// </summary>
        public ComboVariaveisAvaliacao(Probabilidade prob)
        {
            InitializeComponent();
            LBLTitulo.Text = LangHelperPCL.GetText("header_ListaMapeamento_TituloProbabilidade");
            On<iOS>().SetUseSafeArea(false);
            Probabilidade = prob;
            ConfigurarProbabilidade();
        }
        public ComboVariaveisAvaliacao(Severidade sev)
        {
            InitializeComponent();
            LBLTitulo.Text = LangHelperPCL.GetText("header_ListaMapeamento_TituloSeveridade");
            On<iOS>().SetUseSafeArea(false);
            Severidade = sev;
            ConfigurarSeveridade();
        }
        /// <summary>
        /// The only constructor wrapped in a handler: if building the page fails, the error is
        /// logged and Navigation is asked to pop its top page.
        /// </summary>
        public ComboVariaveisAvaliacao(TemposExposicao Expo)
        {
            try
            {
                InitializeComponent();
                LBLTitulo.Text = LangHelperPCL.GetText("lblExposicao");
                On<iOS>().SetUseSafeArea(false);
                Exposicao = Expo;
                ConfigurarExposicao();
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ComboVariaveisAvaliacao(TempoExposicao)");
                Navigation.PopAsync();
            }
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Unsubscribing the message for App.Mensageira before subscribing drops any handler left
        /// by an earlier instance of this page, so only the newest page reacts to
        /// ProbabilidadeSelecionada. When the reply arrives, the value is stored and the top page
        /// is popped.
        /// </summary>
        private void ConfigurarProbabilidade()
        {
            btnProbabilidade.IsVisible = true;
            LBLTitulo.Text = LangHelperPCL.GetText("header_ListaMapeamento_TituloProbabilidade");
            //subscribe para voltar aqui quando a segunda tela voltar
            MessagingCenter.Unsubscribe<Mensageira, Probabilidade>(App.Mensageira, "ProbabilidadeSelecionada");
            MessagingCenter.Subscribe<Mensageira, Probabilidade>(App.Mensageira, "ProbabilidadeSelecionada", (sender, prob) =>
           {
               try
               {
                   //mostrar a variavel selecionada nesta tela
                   Probabilidade = prob;
                   Navigation.PopAsync();
               }
               catch (Exception ex)
               {
                   DisplayAlert("Erro", ex.Message, "ok");
               }
           });
            VariaveisAtivas = false;
        }
        /// <summary>
        /// Offers every probability from the repository, sorted by Descricao; the choice returns
        /// through the subscription made in ConfigurarProbabilidade.
        /// </summary>
        private void btnProbabilidade_Tapped(object sender, System.EventArgs e)
        {
            List<Probabilidade> lstProbs = ProbabilidadeRepository.Get().OrderBy(X => X.Descricao).ToList();
            var Pg = new ComboListPage(lstProbs, LangHelperPCL.GetText("header_ListaMapeamento_TituloProbabilidade"));
            Navigation.PushAsync(Pg);
        }
        /// <summary>
        /// Same pattern as ConfigurarProbabilidade, for the SeveridadeSelecionada message.
        /// </summary>
        private void ConfigurarSeveridade()
        {
            btnSeveridade.IsVisible = true;
            LBLTitulo.Text = LangHelperPCL.GetText("header_ListaMapeamento_TituloSeveridade");
            //subscribe para voltar aqui quando a segunda tela voltar
            MessagingCenter.Unsubscribe<Mensageira, Severidade>(App.Mensageira, "SeveridadeSelecionada");
            MessagingCenter.Subscribe<Mensageira, Severidade>(App.Mensageira, "SeveridadeSelecionada", (sender, sev) =>
            {
                try
                {
                    //mostrar a variavel selecionada nesta tela
                    Severidade = sev;
                    Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    DisplayAlert("Erro", ex.Message, "ok");
                }
            });
            VariaveisAtivas = false;
        }
        /// <summary>
        /// Offers every severity sorted by Descricao; the choice returns through the subscription
        /// in ConfigurarSeveridade.
        /// </summary>
        private void btnSeveridade_Tapped(object sender, System.EventArgs e)
        {
            List<Severidade> lstSevs = SeveridadeRepository.Get().OrderBy(X => X.Descricao).ToList();
            var Pg = new ComboListPage(lstSevs, LangHelperPCL.GetText("header_ListaMapeamento_TituloSeveridade"));
            Navigation.PushAsync(Pg);
        }
        /// <summary>
        /// Same pattern for exposure, with its own message name; the title stays as the constructor
        /// set it.
        /// </summary>
        private void ConfigurarExposicao()
        {
            btnExposicao.IsVisible = true;
            MessagingCenter.Unsubscribe<Mensageira, TemposExposicao>(App.Mensageira, "ExposicaoSelecionadaComboPage");
            //subscribe para voltar aqui quando a segunda tela voltar
            MessagingCenter.Subscribe<Mensageira, TemposExposicao>(App.Mensageira, "ExposicaoSelecionadaComboPage", (sender, Expo) =>
         {
             try
             {
                 //mostrar a variavel selecionada nesta tela
                 Exposicao = Expo;
                 Navigation.PopAsync();
             }
             catch (Exception ex)
             {
                 DisplayAlert("Erro", ex.Message, "ok");
             }
         });
            VariaveisAtivas = false;
        }
        /// <summary>
        /// Unlike the other two buttons, the exposure times are passed in repository order,
        /// unsorted, and a failure is only logged.
        /// </summary>
        private void btnExposicao_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                var Pg = new ComboListPage(TemposExposicaoRepository.Get(), LangHelperPCL.GetText("lblExposicao"));
                Navigation.PushAsync(Pg);
            }
            catch (Exception ex)
            {
                LogAuxiliar.InserirErro(ex, "ComboVariaveisAvaliacao(btnExposicao_Tapped)");
            }
        }
        /// <summary>
        /// Rows whose SelecaoPermitida is false are ignored. Clearing SelectedItem lets the same
        /// row be tapped again; that reset fires this handler once more with a null item, which the
        /// first check skips.
        /// </summary>
        private void ItemSelecionado(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                VariavelOpcaoAvaliacao item = (e.SelectedItem as VariavelOpcaoAvaliacao);
                if (item.SelecaoPermitida)
                {
                    SelecionarVariavel(item);
                }
                LVItens.SelectedItem = null;
            }
        }
        /// <summary>
        /// Shows the overlay, then fetches the variable's options off the UI thread. The helper
        /// returns an untyped object, so the list's runtime type decides the element type and the
        /// title. Each branch sorts by Descricao and pushes a ComboListPage wired to
        /// Page_ItemSelecionado; a result of any other type pushes nothing. OnDisappearing hides
        /// the overlay once the new page covers this one.
        /// </summary>
        public void SelecionarVariavel(VariavelOpcaoAvaliacao Variavel)
        {
            loadingGrid.IsVisible = true;
            Task.Run(() =>
           {
               object lstOpcoes = MapeamentoAuxiliar.RetornarOpcoesVariavelAvaliacao(Variavel.OIDVariavel);
               if (lstOpcoes is List<Abrangencia>)
               {
                   List<Abrangencia> lstItens = (lstOpcoes as List<Abrangencia>).OrderBy(X => X.Descricao).ToList();
                   ComboListPage page = new ComboListPage(lstItens, LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna38"));
                   // Event wiring and navigation are marshalled to the main thread because this
                   // code runs inside Task.Run.
                   Device.BeginInvokeOnMainThread(() =>
               {
                   page.ItemSelecionado += Page_ItemSelecionado;
                   Navigation.PushAsync(page);
               });
               }
               else if (lstOpcoes is List<Consequencia>)
               {
                   List<Consequencia> lstItens = (lstOpcoes as List<Consequencia>).OrderBy(X => X.Descricao).ToList();
                   ComboListPage page = new ComboListPage(lstItens, LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna37"));
                   // Same main-thread push for the consequence options.
                   Device.BeginInvokeOnMainThread(() =>
               {
                   page.ItemSelecionado += Page_ItemSelecionado;
                   Navigation.PushAsync(page);
               });
               }
               else if (lstOpcoes is List<TemposExposicao>)
               {
                   List<TemposExposicao> lstItens = (lstOpcoes as List<TemposExposicao>).OrderBy(X => X.Descricao).ToList();
                   ComboListPage page = new ComboListPage(lstItens, LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna26"));
                   // Same main-thread push for the exposure-time options.
                   Device.BeginInvokeOnMainThread(() =>
               {
                   page.ItemSelecionado += Page_ItemSelecionado;
                   Navigation.PushAsync(page);
               });
               }
               else if (lstOpcoes is List<PessoasExposta>)
               {
                   List<PessoasExposta> lstItens = (lstOpcoes as List<PessoasExposta>).OrderBy(X => X.Descricao).ToList();
                   ComboListPage page = new ComboListPage(lstItens, LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna28"));
                   // Same main-thread push for the exposed-people options.
                   Device.BeginInvokeOnMainThread(() =>
               {
                   page.ItemSelecionado += Page_ItemSelecionado;
                   Navigation.PushAsync(page);
               });
               }
               else if (lstOpcoes is List<ConscienciasPerigo>)
               {
                   List<ConscienciasPerigo> lstItens = (lstOpcoes as List<ConscienciasPerigo>).OrderBy(X => X.Descricao).ToList();
                   ComboListPage page = new ComboListPage(lstItens, LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna27"));
                   // Same main-thread push for the hazard-awareness options.
                   Device.BeginInvokeOnMainThread(() =>
               {
                   page.ItemSelecionado += Page_ItemSelecionado;
                   Navigation.PushAsync(page);
               });
               }
           });
        }
        /// <summary>
        /// Maps the option's type to a fixed variable number (Abrangencia 1, Consequencia 2,
        /// TemposExposicao 3, PessoasExposta 4, ConscienciasPerigo 5) and copies its OID,
        /// description and colours onto the row with that OIDVariavel. For example, picking a
        /// Consequencia with OID 7 sets OIDOpcao to 7 on the row whose OIDVariavel is 2. Only the
        /// first matching row changes.
        /// </summary>
        private void Page_ItemSelecionado(object sender, ItemSelecionadoEventArgs e)
        {
            var Lista = LVItens.ItemsSource as List<VariavelOpcaoAvaliacao>;
            if (e.ItemSelecionado is Abrangencia)
            {
                VariavelOpcaoAvaliacao Item = Lista.Where(X => X.OIDVariavel == 1).FirstOrDefault();
                Item.OIDOpcao = (e.ItemSelecionado as Abrangencia).OID;
                Item.OpcaoDescricao = (e.ItemSelecionado as Abrangencia).Descricao;
                Item.CorFundo = (e.ItemSelecionado as Abrangencia).CorFundo;
                Item.CorTexto = (e.ItemSelecionado as Abrangencia).CorTexto;
            }
            if (e.ItemSelecionado is Consequencia)
            {
                VariavelOpcaoAvaliacao Item = Lista.Where(X => X.OIDVariavel == 2).FirstOrDefault();
                Item.OIDOpcao = (e.ItemSelecionado as Consequencia).OID;
                Item.OpcaoDescricao = (e.ItemSelecionado as Consequencia).Descricao;
                Item.CorFundo = (e.ItemSelecionado as Consequencia).CorFundo;
                Item.CorTexto = (e.ItemSelecionado as Consequencia).CorTexto;
            }
            if (e.ItemSelecionado is TemposExposicao)
            {
                VariavelOpcaoAvaliacao Item = Lista.Where(X => X.OIDVariavel == 3).FirstOrDefault();
                Item.OIDOpcao = (e.ItemSelecionado as TemposExposicao).OID;
                Item.OpcaoDescricao = (e.ItemSelecionado as TemposExposicao).Descricao;
                Item.CorFundo = (e.ItemSelecionado as TemposExposicao).CorFundo;
                Item.CorTexto = (e.ItemSelecionado as TemposExposicao).CorTexto;
            }
            if (e.ItemSelecionado is PessoasExposta)
            {
                VariavelOpcaoAvaliacao Item = Lista.Where(X => X.OIDVariavel == 4).FirstOrDefault();
                Item.OIDOpcao = (e.ItemSelecionado as PessoasExposta).OID;
                Item.OpcaoDescricao = (e.ItemSelecionado as PessoasExposta).Descricao;
                Item.CorFundo = (e.ItemSelecionado as PessoasExposta).CorFundo;
                Item.CorTexto = (e.ItemSelecionado as PessoasExposta).CorTexto;
            }
            if (e.ItemSelecionado is ConscienciasPerigo)
            {
                VariavelOpcaoAvaliacao Item = Lista.Where(X => X.OIDVariavel == 5).FirstOrDefault();
                Item.OIDOpcao = (e.ItemSelecionado as ConscienciasPerigo).OID;
                Item.OpcaoDescricao = (e.ItemSelecionado as ConscienciasPerigo).Descricao;
                Item.CorFundo = (e.ItemSelecionado as ConscienciasPerigo).CorFundo;
                Item.CorTexto = (e.ItemSelecionado as ConscienciasPerigo).CorTexto;
            }
            // Rebinding the same list makes the ListView rebuild its rows from the changed items.
            LVItens.ItemsSource = null;
            LVItens.ItemsSource = Lista;
        }
        private void Voltar_Clicked(object sender, System.EventArgs e)
        {
            SalvarAlteracoes();
        }
        /// <summary>
        /// Shared by Voltar and the back button. The short delay gives the overlay a chance to
        /// appear before handlers run. List mode raises ConcluidoClicado and pops this page. The
        /// single modes check Probabilidade, then Severidade, then Exposicao, and broadcast the
        /// first non-null one from msg under ProbSelecionado, SevSelecionado or
        /// ExposicaoSelecionada, without popping here. If none is set, nothing is sent.
        /// </summary>
        private async void SalvarAlteracoes()
        {
            loadingGrid.IsVisible = true;
            await Task.Delay(150);
            if (VariaveisAtivas == true)
            {
                ConcluidoClicado?.Invoke(LVItens.ItemsSource as List<VariavelOpcaoAvaliacao>);
                await Navigation.PopAsync();
            }
            else if (Probabilidade != null)
            {
                MessagingCenter.Send<Mensageira, Probabilidade>(msg, "ProbSelecionado", Probabilidade);
            }
            else if (Severidade != null)
            {
                MessagingCenter.Send<Mensageira, Severidade>(msg, "SevSelecionado", Severidade);
            }
            else if (Exposicao != null)
            {
                MessagingCenter.Send<Mensageira, TemposExposicao>(msg, "ExposicaoSelecionada", Exposicao);
            }
            loadingGrid.IsVisible = false;
        }
        /// <summary>
        /// Returning true cancels the default back navigation, so the hardware back button goes
        /// through SalvarAlteracoes instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            SalvarAlteracoes();
            return true;
        }

        /// <summary>
        /// Hides the overlay left on by SelecionarVariavel or SalvarAlteracoes, so it is gone when
        /// this page shows again.
        /// </summary>
        protected override void OnDisappearing()
        {
            loadingGrid.IsVisible = false;
            base.OnDisappearing();
        }
        #endregion
    }
}
