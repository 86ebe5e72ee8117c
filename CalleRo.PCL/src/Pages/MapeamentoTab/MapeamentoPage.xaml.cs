/*
 * Shows a form for one Mapeamento that belongs to a Unidade. The constructors size the fields,
 * fill a banner from the Unidade and load each picker's list from repositories or
 * MapeamentoAuxiliar. When an existing Mapeamento is passed, they also preselect the items whose
 * OID matches its stored ids. Choosing a CondicoesPerigosa, in its picker or through a pushed
 * ComboListPage, fills the energy text or re-runs AlterarConfigQuanti, which enables or dims the
 * Quali/Quanti panel. Leaving by the back button or Voltar builds a new Mapeamento from the
 * current selections on a worker thread, then raises SalvarClicado and pops the page on the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.EvenArgs;
using CalleRo.PCL.Langs;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Controls;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace CalleRo.PCL.Pages.MapeamentoTab
{
    public partial class MapeamentoPage : ContentPage
    {
        /// <summary>
        /// Unit whose data fills the banner and keys the Quali/Quanti config lookup;
        /// SalvarAlteracoes saves its OID or MobileID as the entry's Unidade.
        /// </summary>
        private Unidade Unidade { get; set; }

        /// <summary>
        /// Entry being edited; stays null with the one-argument constructor, and SalvarAlteracoes
        /// then creates fresh MobileIDs and zero OIDs.
        /// </summary>
        private Mapeamento Mapeamento { get; set; }

        /// <summary>
        /// PopularCampos must run before AdicionarDadosNosCombos, because the latter casts each
        /// picker's ItemsSource to a List and searches it. Any exception in this sequence is shown
        /// as an alert, preferring the inner exception's message, instead of leaving the
        /// constructor.
        /// </summary>
        public MapeamentoPage(Mapeamento Mapeamento, Unidade UnidadeSelecionada)
        {
            InitializeComponent();
            try
            {
                this.On<iOS>().SetUseSafeArea(true);
                this.Unidade = UnidadeSelecionada;
                this.Mapeamento = Mapeamento;
                // Both pickers get half of the main page width after a 40 margin; see
                // RetornarWidthCampos.
                this.PKCondicaoOperacao.WidthRequest = this.RetornarWidthCampos();
                this.PKIncidencia.WidthRequest = this.RetornarWidthCampos();
                this.LBLHierarquia.WidthRequest = Convert.ToInt32(Application.Current.MainPage.Width) - 40;
                this.EditarBanner();
                this.PopularCampos();
                this.AdicionarDadosNosCombos();
            }
            catch (Exception ex)
            {
                this.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), (ex.InnerException ?? ex).Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// New-entry constructor: pickers are filled but only PKIncidencia gets a default
        /// selection. Unlike the other constructor, exceptions here are not caught.
        /// </summary>
        public MapeamentoPage(Unidade UnidadeSelecionada)
        {
            InitializeComponent();
            this.On<iOS>().SetUseSafeArea(true);
            this.Unidade = UnidadeSelecionada;
            this.LBLHierarquia.WidthRequest = Convert.ToInt32(Application.Current.MainPage.Width) - 40;
            this.PKCondicaoOperacao.WidthRequest = this.RetornarWidthCampos();
            this.PKIncidencia.WidthRequest = this.RetornarWidthCampos();
            this.EditarBanner();
            this.PopularCampos();
            // Keeps any existing PKIncidencia selection, otherwise picks its first item.
            this.PKIncidencia.SelectedIndex = this.PKIncidencia.SelectedItem == null ? 0 : this.PKIncidencia.SelectedIndex;
        }

        /// <summary>
        /// The banner is filled only from Unidade; with a null Unidade the labels keep whatever
        /// they already show. The risk factor is shown with one decimal and turns red only above 1,
        /// so 1.0 stays black and 1.1 is red.
        /// </summary>
        public void EditarBanner()
        {
            if (this.Unidade != null)
            {
                this.LBLFatorRisco.Text = this.Unidade.FatorRiscoPresente.ToString("N1");
                this.LBLFatorRisco.TextColor = this.Unidade.FatorRiscoPresente > 1 ? Color.Red : Color.Black;
                this.LBLHierarquia.Text = UnidadeAuxiliar.RetornarHierarquia(this.Unidade);
                this.LBLProcesso.Text = this.Unidade.Descricao;
            }
        }

        /// <summary>
        /// Preselects each picker by matching the item OID to the id stored in Mapeamento.
        /// FirstOrDefault yields null when nothing matches, which leaves that picker without a
        /// selection. Does nothing for a null Mapeamento. Failures are rethrown as a new Exception
        /// carrying only the original message, and the edit constructor displays that message.
        /// </summary>
        public void AdicionarDadosNosCombos()
        {
            try
            {
                if (this.Mapeamento != null)
                {
                    var Ambiente = ((List<Domain.Entidades.Ambiente>)this.PKAmbiente.ItemsSource).Where(X => X.OID == Mapeamento.Ambiente).FirstOrDefault();
                    this.PKAmbiente.SelectedItem = Ambiente;
                    var CondicoesOperacao = ((List<Domain.Entidades.CondicoesOperacao>)this.PKCondicaoOperacao.ItemsSource).Where(X => X.OID == Mapeamento.CondicoesOperacao).FirstOrDefault();
                    this.PKCondicaoOperacao.SelectedItem = CondicoesOperacao;
                    var Incidencia = ((List<Domain.Entidades.Incidencia>)this.PKIncidencia.ItemsSource).Where(X => X.OID == Mapeamento.Incidencia).FirstOrDefault();
                    this.PKIncidencia.SelectedItem = Incidencia;
                    var Energia = ((List<CondicoesPerigosa>)this.PKCondicaoPerigosa.ItemsSource).Where(X => X.OID == Mapeamento.CondicaoPerigosa).FirstOrDefault();
                    this.PKCondicaoPerigosa.SelectedItem = Energia;

                    var Descricao = Mapeamento.Circunstancias;
                    this.TXTCircunstancias.Text = Descricao;

                    var OrigemPerigo = ((List<OrigensPerigo>)this.PKOrigemCondicao.ItemsSource).Where(X => X.OID == Mapeamento.OrigemPerigo).FirstOrDefault();
                    this.PKOrigemCondicao.SelectedItem = OrigemPerigo;
                    var EventoIndesejado = ((List<EventosIndesejado>)this.PKAEventoIndesejado.ItemsSource).Where(X => X.OID == Mapeamento.EventoIndesejado).FirstOrDefault();
                    this.PKAEventoIndesejado.SelectedItem = EventoIndesejado;
                    var LesaoDano = ((List<LesoesDano>)this.PKLesao.ItemsSource).Where(X => X.OID == Mapeamento.LesaoDano).FirstOrDefault();
                    this.PKLesao.SelectedItem = LesaoDano;
                    // TipoExposicao is compared with the Valor of the two fixed items built in
                    // PopularCampos: 0 selects "Quali", 1 selects "Quanti", and any other value
                    // selects nothing.
                    var TipoAvaliacao = ((List<CalleRo.Domain.Entidades.Not_Mapped.ItemSourceEntity>)this.PKTipoAvaliacao.ItemsSource).Where(X => Convert.ToInt32(X.Valor) == (this.Mapeamento != null ? Mapeamento.TipoExposicao : 0)).FirstOrDefault();
                    this.PKTipoAvaliacao.SelectedItem = TipoAvaliacao;
                }
            }
            catch (System.Exception ex)
            {
                throw new Exception("Erro ao tentar popular os campos: " + ex.Message);
            }
        }

        /// <summary>
        /// PKAmbiente is filtered by the current Unidade; the other lists are the full repository
        /// results, and every picker displays Descricao. It ends with AlterarConfigQuanti for the
        /// Mapeamento's CondicaoPerigosa, or 0 for a new entry, so Unidade must already be set.
        /// </summary>
        public void PopularCampos()
        {
            this.PKAmbiente.ItemsSource = MapeamentoAuxiliar.RetornarAmbientePorUnidade(this.Unidade);
            this.PKAmbiente.ItemDisplayBinding = new Binding("Descricao");
            this.PKLesao.ItemsSource = LesoesDanoRepository.Get();
            this.PKLesao.ItemDisplayBinding = new Binding("Descricao");
            this.PKIncidencia.ItemsSource = IncidenciaRepository.Get();
            this.PKIncidencia.ItemDisplayBinding = new Binding("Descricao");
            this.PKOrigemCondicao.ItemsSource = OrigensPerigoRepository.Get();
            this.PKOrigemCondicao.ItemDisplayBinding = new Binding("Descricao");
            this.PKCondicaoOperacao.ItemsSource = CondicoesOperacaoRepository.Get();
            this.PKCondicaoOperacao.ItemDisplayBinding = new Binding("Descricao");
            this.PKCondicaoPerigosa.ItemsSource = CondicoesPerigosasRepository.Get();
            this.PKCondicaoPerigosa.ItemDisplayBinding = new Binding("Descricao");
            this.PKAEventoIndesejado.ItemsSource = EventoIndesejadoRepository.Get();
            this.PKAEventoIndesejado.ItemDisplayBinding = new Binding("Descricao");

            this.PKTipoAvaliacao.ItemsSource = new List<CalleRo.Domain.Entidades.Not_Mapped.ItemSourceEntity>
            {
                new CalleRo.Domain.Entidades.Not_Mapped.ItemSourceEntity
                {
                    Descricao = "Quali",
                    Valor = 0
                },
                new CalleRo.Domain.Entidades.Not_Mapped.ItemSourceEntity
                {
                    Descricao = "Quanti",
                    Valor = 1
                }
            };
            this.PKTipoAvaliacao.ItemDisplayBinding = new Binding("Descricao");
            this.AlterarConfigQuanti(this.Mapeamento != null ? this.Mapeamento.CondicaoPerigosa : 0);
        }

        /// <summary>
        /// The unit key is the MobileID when OID is 0, otherwise the OID as text (OID 7 gives "7").
        /// A null config clears the message and dims the panel to 0.6. The panel is enabled at full
        /// opacity only when QUALIQUANTI is exactly "Quanti".
        /// </summary>
        public void AlterarConfigQuanti(int CondicaoPerigosa)
        {
            var vConfigTipoAvalicao = MapeamentoAuxiliar.RetornarConfigQuanti(this.Unidade.OID == 0 ? this.Unidade.MobileID : this.Unidade.OID.ToString(), CondicaoPerigosa);
            this.LBLMensagemQuali.Text = vConfigTipoAvalicao != null ? vConfigTipoAvalicao["MENSAGEMTIPO"].ToString() : "";
            this.PNTipoAvaliacao.IsEnabled = vConfigTipoAvalicao != null && vConfigTipoAvalicao["QUALIQUANTI"].ToString() == "Quanti";
            this.PNTipoAvaliacao.Opacity = vConfigTipoAvalicao != null && vConfigTipoAvalicao["QUALIQUANTI"].ToString() == "Quanti" ? 1 : 0.6;
        }

        /// <summary>
        /// A 400-wide main page gives (400 - 40) / 2 = 180. Integer division truncates, so 401 also
        /// gives 180.
        /// </summary>
        public int RetornarWidthCampos()
        {
            return (Convert.ToInt32(Application.Current.MainPage.Width) - 40) / 2;
        }

        /// <summary>
        /// Returns true when any of the seven listed pickers has no selection or Circunstancias is
        /// null or empty; PKTipoAvaliacao is not checked.
        /// </summary>
        public bool VerificarErro()
        {
            if (this.PKAmbiente.SelectedItem == null ||
                this.PKAEventoIndesejado.SelectedItem == null ||
                this.PKLesao.SelectedItem == null ||
                this.PKIncidencia.SelectedItem == null ||
                this.PKOrigemCondicao.SelectedItem == null ||
                this.PKCondicaoOperacao.SelectedItem == null ||
                this.PKCondicaoPerigosa.SelectedItem == null ||
                String.IsNullOrEmpty(this.TXTCircunstancias.Text)
               )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the PKCondicaoPerigosa list with the conditions of the chosen Energia and
        /// clears its selection, so a condition from a different energy cannot stay selected. Items
        /// that are not Energia are ignored.
        /// </summary>
        void PKEnergia_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            CalleRoPicker Picker = sender as CalleRoPicker;
            if (Picker != null && Picker is CalleRoPicker && Picker.SelectedItem != null)
            {
                var itemSelecionado = Picker.SelectedItem as Energia;
                if (itemSelecionado != null)
                {
                    this.PKCondicaoPerigosa.ItemsSource = CondicoesPerigosasRepository.GetByEnergia(itemSelecionado.OID);
                    this.PKCondicaoPerigosa.SelectedIndex = -1;
                    this.PKCondicaoPerigosa.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Subscribers receive the Mapeamento built by SalvarAlteracoes.
        /// </summary>
        public delegate void SalvarClicadoDelegate(Domain.Entidades.Mapeamento Mapeamento);

        public event SalvarClicadoDelegate SalvarClicado;


        void Voltar_Clicked(object sender, System.EventArgs e)
        {
            SalvarAlteracoes();
        }

        /// <summary>
        /// Returning true cancels the default back navigation. The page is popped only by
        /// SalvarAlteracoes after the entry is built, so it stays open if building fails.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            SalvarAlteracoes();
            return true;
        }

        /// <summary>
        /// Shows the overlay, then works on a worker thread. Each picker maps to its item's OID, or
        /// 0 when nothing is selected. Energia is taken from the selected CondicoesPerigosa.
        /// </summary>
        void SalvarAlteracoes()
        {
            this.loadingGrid.IsVisible = true;
            Task.Run(() =>
            {
                try
                {
                    this.VerificarErro();
                    // Existing MobileIDs are reused so that saving again keeps the same identity;
                    // a new GUID is made only when none exists. TipoExposicao is 0 for index -1 or
                    // 0 and 1 for index 1.
                    Domain.Entidades.Mapeamento MapSalvo = new Domain.Entidades.Mapeamento
                    {
                        Ambiente = this.PKAmbiente.SelectedItem != null ? ((Domain.Entidades.Ambiente)this.PKAmbiente.SelectedItem).OID : 0,
                        CondicoesOperacao = this.PKCondicaoOperacao.SelectedItem != null ? ((Domain.Entidades.CondicoesOperacao)this.PKCondicaoOperacao.SelectedItem).OID : 0,
                        Incidencia = this.PKIncidencia.SelectedItem != null ? ((Domain.Entidades.Incidencia)this.PKIncidencia.SelectedItem).OID : 0,
                        Energia = this.PKCondicaoPerigosa.SelectedItem != null ? ((Domain.Entidades.CondicoesPerigosa)this.PKCondicaoPerigosa.SelectedItem).Energia : 0,
                        CondicaoPerigosa = this.PKCondicaoPerigosa.SelectedItem != null ? ((Domain.Entidades.CondicoesPerigosa)this.PKCondicaoPerigosa.SelectedItem).OID : 0,
                        Circunstancias = this.TXTCircunstancias.Text,
                        OrigemPerigo = this.PKOrigemCondicao.SelectedItem != null ? ((Domain.Entidades.OrigensPerigo)this.PKOrigemCondicao.SelectedItem).OID : 0,
                        EventoIndesejado = this.PKAEventoIndesejado.SelectedItem != null ? ((Domain.Entidades.EventosIndesejado)this.PKAEventoIndesejado.SelectedItem).OID : 0,
                        LesaoDano = this.PKLesao.SelectedItem != null ? ((Domain.Entidades.LesoesDano)this.PKLesao.SelectedItem).OID : 0,
                        SYNC_DATE_Avaliacao = DateTime.UtcNow.ToUniversalTime(),
                        SYNC_DATE_Mapeamento = DateTime.UtcNow.ToUniversalTime(),
                        MobileID_Avaliacao = this.Mapeamento != null && !String.IsNullOrEmpty(this.Mapeamento.MobileID_Avaliacao) ? this.Mapeamento.MobileID_Avaliacao : Guid.NewGuid().ToString(),
                        MobileID_Mapeamento = this.Mapeamento != null && !String.IsNullOrEmpty(this.Mapeamento.MobileID_Mapeamento) ? this.Mapeamento.MobileID_Mapeamento : Guid.NewGuid().ToString(),
                        OIDMapeamento = this.Mapeamento != null ? this.Mapeamento.OIDMapeamento : 0,
                        OIDAvaliacao = this.Mapeamento != null ? this.Mapeamento.OIDAvaliacao : 0,
                        MapeamentoId = this.Mapeamento != null ? this.Mapeamento.MapeamentoId : 0,
                        Unidade = this.Unidade != null && this.Unidade.OID > 0 ? this.Unidade.OID.ToString() : (this.Unidade != null && !String.IsNullOrEmpty(this.Unidade.MobileID) ? this.Unidade.MobileID : (this.Mapeamento != null ? this.Mapeamento.Unidade : "0")),
                        TipoExposicao = PKTipoAvaliacao.SelectedIndex == -1 || PKTipoAvaliacao.SelectedIndex == 0 ? 0 : 1
                    };

                    // How Unidade resolves: OID 12 gives "12"; OID 0 with MobileID "m1" gives
                    // "m1"; otherwise it falls back to Mapeamento.Unidade, or "0" when there is no
                    // Mapeamento. "0" stops the save here, before the event is raised.
                    if (MapSalvo.Unidade == "0")
                    {
                        throw new Exception("Unidade Selecionada de forma errada, favor reportar o numero 10332 para o suporte callero");
                    }

                    // Raising the event and popping touch the UI, so both go to the main thread;
                    // subscribers get the entry before the page leaves.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SalvarClicado?.Invoke(MapSalvo);
                        this.Navigation.PopAsync();
                    });

                }
                catch (System.Exception ex)
                {
                    // Failures, including the unit check above, are shown as an alert and the page
                    // stays open.
                    base.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
                }
            });
        }

        /// <summary>
        /// Sets TxtEnergiaEnvolvida to the Descricao of the Energia whose OID equals the
        /// condition's Energia, or blank when none matches. The full EnergiasRepository list is
        /// scanned on every change.
        /// </summary>
        void PKCondicaoPerigosa_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                CalleRoPicker Picker = sender as CalleRoPicker;
                if (Picker != null && Picker is CalleRoPicker && Picker.SelectedItem != null)
                {
                    var CondicaoPeri = Picker.SelectedItem as CondicoesPerigosa;
                    if (CondicaoPeri != null)
                    {
                        var EnergiaEncontrada = EnergiasRepository.Get().Where(x => x.OID == CondicaoPeri.Energia).FirstOrDefault();
                        this.TxtEnergiaEnvolvida.Text = EnergiaEncontrada != null ? EnergiaEncontrada.Descricao : "";
                    }
                }
            }
            catch (System.Exception ex)
            {
                base.DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message, LangHelperPCL.GetText("BotaoAlerta"));
            }
        }
        /// <summary>
        /// Offers the current PKCondicaoPerigosa list, so after an energy filter only that energy's
        /// conditions appear. The page is built off the main thread; the subscription, push and
        /// hiding of the overlay happen on the main thread.
        /// </summary>
        void CondicaoPerigosaTapped(object sender, System.EventArgs e)
        {
            this.loadingGrid.IsVisible = true;
            Task.Run(() =>
            {
                var ItensSourceList = this.PKCondicaoPerigosa.ItemsSource;
                var Page = new ComboListPage(ItensSourceList, LangHelperPCL.GetText("lblLegenda_CondicaoPerigosa"));
                Device.BeginInvokeOnMainThread(() =>
                {
                    Page.ItemSelecionado += Page_CondicaoPerigosaSelecionada;
                    this.Navigation.PushAsync(Page);
                    this.loadingGrid.IsVisible = false;
                });
            });
        }

        /// <summary>
        /// Maps the chosen item back by IndexOf in the current ItemsSource; an item not in the list
        /// gives -1 and clears the selection. It then re-evaluates the Quali/Quanti config for the
        /// new condition. Exceptions are swallowed.
        /// </summary>
        void Page_CondicaoPerigosaSelecionada(object sender, ItemSelecionadoEventArgs e)
        {
            try
            {
                this.PKCondicaoPerigosa.SelectedIndex = this.PKCondicaoPerigosa.ItemsSource.IndexOf(e.ItemSelecionado);
                var CondicaoPerigosa = e.ItemSelecionado as CondicoesPerigosa;
                if (CondicaoPerigosa != null)
                {
                    this.AlterarConfigQuanti(CondicaoPerigosa.OID);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern as CondicaoPerigosaTapped, for the PKAEventoIndesejado list.
        /// </summary>
        void EventoIndesejado_Tapped(object sender, System.EventArgs e)
        {
            this.loadingGrid.IsVisible = true;
            Task.Run(() =>
            {
                var ListItensSource = this.PKAEventoIndesejado.ItemsSource;
                var PageEvento = new ComboListPage(ListItensSource, LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna14"));
                Device.BeginInvokeOnMainThread(() =>
                {
                    PageEvento.ItemSelecionado += PageEvento_ItemSelecionado;
                    this.Navigation.PushAsync(PageEvento);
                    this.loadingGrid.IsVisible = false;
                });
            });
        }

        /// <summary>
        /// Same pattern as CondicaoPerigosaTapped, for the PKLesao list.
        /// </summary>
        void LesaoDano_Tapped(object sender, System.EventArgs e)
        {
            this.loadingGrid.IsVisible = true;
            Task.Run(() =>
            {
                var ListItensSource = this.PKLesao.ItemsSource;
                var PageLesaoDano = new ComboListPage(ListItensSource, LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna15"));
                Device.BeginInvokeOnMainThread(() =>
                {
                    PageLesaoDano.ItemSelecionado += PageLesaoDano_ItemSelecionado;
                    this.Navigation.PushAsync(PageLesaoDano);
                    this.loadingGrid.IsVisible = false;
                });
            });
        }

        /// <summary>
        /// An item not found in the list gives index -1, which clears the selection.
        /// </summary>
        void PageLesaoDano_ItemSelecionado(object sender, ItemSelecionadoEventArgs e)
        {
            this.PKLesao.SelectedIndex = this.PKLesao.ItemsSource.IndexOf(e.ItemSelecionado);
        }

        void PageEvento_ItemSelecionado(object sender, ItemSelecionadoEventArgs e)
        {
            this.PKAEventoIndesejado.SelectedIndex = this.PKAEventoIndesejado.ItemsSource.IndexOf(e.ItemSelecionado);
        }

        /// <summary>
        /// Hides the overlay whenever this page leaves the screen, including when a ComboListPage
        /// is pushed on top or after a save pops this page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.loadingGrid.IsVisible = false;
        }

        /// <summary>
        /// Sets five pickers to their second item (index 1) and fills Circunstancias with a random
        /// number from 1 to 499. PKLesao, PKAEventoIndesejado and PKTipoAvaliacao are left
        /// unchanged.
        /// </summary>
        void BtnPopularParaTestes_Clicked(object sender, System.EventArgs e)
        {
            this.PKAmbiente.SelectedIndex = 1;
            this.PKCondicaoOperacao.SelectedIndex = 1;
            this.PKIncidencia.SelectedIndex = 1;
            this.PKCondicaoPerigosa.SelectedIndex = 1;
            this.TXTCircunstancias.Text = "Circunstancia Automatica: " + new Random().Next(1, 500).ToString();
            this.PKOrigemCondicao.SelectedIndex = 1;
        }
    }
}
