/*
 * Collects a task description and its seven language translations, then hands them to whoever
 * listens as a new TarefaCaracterizacao record. Typing in the main description fills each language
 * field the user has not edited. Saving also fills any language field still empty. It then raises
 * EventoBotaoSalvar with the record and pops the page. The toolbar's back action and the hardware
 * back button both go through one path that shows a loading overlay before popping.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Threading.Tasks;
using CalleRo.PCL.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdicionarTarefaPage : ContentPage
    {
        /// <summary>
        /// Subscribers receive the new TarefaCaracterizacao as the sender argument, so handlers
        /// must cast sender to read the record.
        /// </summary>
        public delegate void OnSalvar(object sender, EventArgs e);
        public event OnSalvar EventoBotaoSalvar;

        /// <summary>
        /// Objeto Unidade
        /// </summary>
        private Unidade Unidade { get; set; }

        /// <summary>
        /// Keeps the language fields in step with the main description until the user types in one
        /// of them.
        /// </summary>
        private void Descricao_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A language entry typed in while it has focus is flagged as Editado for good. That
            // stops later changes to the main description from overwriting it.
            if(sender is CalleroEntry && ((CalleroEntry)sender).IsFocused)
            {
               ((CalleroEntry)sender).Editado = true;
            }
            else
            {
               // Every other change copies the main text into each language field not flagged
               // Editado. For example, if only ESES was typed in, changing the main text to
               // "Limpar" sets the other six fields to "Limpar" and leaves ESES alone.
               TXTDescricao_ENUS.Text = (!TXTDescricao_ENUS.Editado) ? TXTDescricao.Text : TXTDescricao_ENUS.Text;
               TXTDescricao_PTBR.Text = (!TXTDescricao_PTBR.Editado) ? TXTDescricao.Text : TXTDescricao_PTBR.Text;
               TXTDescricao_ESES.Text = (!TXTDescricao_ESES.Editado) ? TXTDescricao.Text : TXTDescricao_ESES.Text;
               TXTDescricao_ITIT.Text = (!TXTDescricao_ITIT.Editado) ? TXTDescricao.Text : TXTDescricao_ITIT.Text;
               TXTDescricao_ZHHANS.Text = (!TXTDescricao_ZHHANS.Editado) ? TXTDescricao.Text : TXTDescricao_ZHHANS.Text;
               TXTDescricao_SKSK.Text = (!TXTDescricao_SKSK.Editado) ? TXTDescricao.Text : TXTDescricao_SKSK.Text;
               TXTDescricao_RURU.Text = (!TXTDescricao_RURU.Editado) ? TXTDescricao.Text : TXTDescricao_RURU.Text;
            }   
        }

        /// <summary>
        /// Construtor da passagem.
        /// </summary>
        public AdicionarTarefaPage(Unidade Unidade)
        {
            InitializeComponent();
            this.Unidade = Unidade;
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "");

        }




        /// <summary>
        /// Botão mostrar campos de idiomas
        /// Responsável por mostrar ou ocultar os campos de idiomas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMostrarCamposIdioma_Clicked(object sender, EventArgs e)
        {
            // Inverts the panel's current visibility, so each click alternates between showing and
            // hiding it.
            var campoVisivel = this.STLCamposIdioma.IsVisible;
            MostrarOcultarCamposIdioma(!campoVisivel);
        }

        /// <summary>
        /// Mostrar ocultar campos de idioma
        /// Responsável por mostrar ou ocultar os campos de idiomas
        /// </summary>
        /// <param name="CampoVisivel">Variável para identificar se o campo idioma deve ser visivel ou não</param>
        public void MostrarOcultarCamposIdioma(bool CampoVisivel)
        {
            this.STLCamposIdioma.IsVisible = CampoVisivel;
        }

        /// <summary>
        /// Botão para salvar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnSalvar_Clicked(object sender, System.EventArgs e)   //Eventos
        {
            // Run first so the record built below has no empty translation unless the main
            // description is empty too.
            AdicionarTextoCamposIdioma(TXTDescricao.Text);
            // With no subscribers, no record is built, but the page still closes below.
            if (EventoBotaoSalvar != null)
                EventoBotaoSalvar(new TarefaCaracterizacao()
                {
                    GCRecord = null,
                    OID  = 0,
                    Descricao_ptBR = TXTDescricao_PTBR.Text,
                    Descricao_enUS = TXTDescricao_ENUS.Text,
                    Descricao_esES = TXTDescricao_ESES.Text,
                    Descricao_itIT = TXTDescricao_ITIT.Text,
                    Descricao_ruRU = TXTDescricao_RURU.Text,
                    Descricao_skSK = TXTDescricao_SKSK.Text,
                    Descricao_zhHans = TXTDescricao_ZHHANS.Text,
                    SYNC_DATE = DateTime.UtcNow,
                    NovoRegistro = true,
                    MobileID = Guid.NewGuid().ToString()
                },
                e);

            // Leaves the page whether or not anyone received the record.
            Navigation.PopAsync();


        }

        /// <summary>
        /// Popula os campos de idioma apenas que estão vazios
        /// </summary>
        /// <param name="Texto"></param>
        public void AdicionarTextoCamposIdioma(string Texto)
        {
            // Only empty or null fields take the given text, so text already in a field is kept.
            TXTDescricao_ENUS.Text = string.IsNullOrEmpty(TXTDescricao_ENUS.Text) ? Texto : TXTDescricao_ENUS.Text;
            TXTDescricao_PTBR.Text = string.IsNullOrEmpty(TXTDescricao_PTBR.Text) ? Texto : TXTDescricao_PTBR.Text;
            TXTDescricao_ESES.Text = string.IsNullOrEmpty(TXTDescricao_ESES.Text) ? Texto : TXTDescricao_ESES.Text;
            TXTDescricao_ITIT.Text = string.IsNullOrEmpty(TXTDescricao_ITIT.Text) ? Texto : TXTDescricao_ITIT.Text;
            TXTDescricao_ZHHANS.Text = string.IsNullOrEmpty(TXTDescricao_ZHHANS.Text) ? Texto : TXTDescricao_ZHHANS.Text;
            TXTDescricao_SKSK.Text = string.IsNullOrEmpty(TXTDescricao_SKSK.Text) ? Texto : TXTDescricao_SKSK.Text;
            TXTDescricao_RURU.Text = string.IsNullOrEmpty(TXTDescricao_RURU.Text) ? Texto : TXTDescricao_RURU.Text;
        }

        /// <summary>
        /// Sends the hardware back button through the same overlay-and-pop path as the toolbar.
        /// Returning true marks the press as handled, so the default pop does not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CalleRoToolbar_VoltarClicked(this, new EventArgs());
            return true;
        }

        async void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            // The overlay is shown and given 200 ms to appear before the page is popped.
            loadingGrid.IsVisible = true;
            await Task.Delay(200);
            await Navigation.PopAsync();
        }
    }
}
