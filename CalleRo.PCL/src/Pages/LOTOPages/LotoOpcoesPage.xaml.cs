/*
 * Shows a checklist of lock-out options loaded from the LOTO repository: locations or methods for
 * a given energy ID, or general observations. The user can search the list, tick entries and add
 * free-text entries, and the ticked descriptions are broadcast on leaving. Two lists are kept:
 * TodasOpcoes holds every entry, while Opcoes is the subset currently shown. Each constructor
 * fills both lists through ConfigInicial and PopularLista. Each later tap, search or free-text add
 * edits these lists and then calls AtualizarLista to rebind the ListView.
 */
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages.TESTES;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.LOTOPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LotoOpcoesPage : ContentPage
    {
        private List<LOTOOpcao> Opcoes_;
        public List<LOTOOpcao> Opcoes
        {
            get { return Opcoes_; }
            // Assigning always stores a new list sorted by Descricao, so Opcoes = TodasOpcoes
            // leaves the two fields as separate lists holding the same objects; the value must not
            // be null.
            set
            {
                Opcoes_ = value.OrderBy(x => x.Descricao).ToList();
                OnPropertyChanged("Opcoes");
            }
        }
        /// <summary>
        /// Set by the constructor; it decides which repository query ConfigInicial runs and which
        /// title is shown.
        /// </summary>
        TipoOpcaoLOTO TipoOpcao;
        public List<LOTOOpcao> TodasOpcoes { get; set; }
        public List<LOTOOpcao> OpcoesFiltradas { get; set; }

        /// <summary>
        /// Builds the page for the locations or methods of the energy given by OIDEnergia; the ID
        /// is only passed on to the repository.
        /// </summary>
        public LotoOpcoesPage(TipoOpcaoLOTO tipoopcao, int OIDEnergia)
        {
            InitializeComponent();
            TipoOpcao = tipoopcao;

            ConfigInicial(OIDEnergia);
        }

        void ConfigInicial(int OIDEnergia)
        {
            // The lists are created before PopularLista runs, because it appends to TodasOpcoes.
            Opcoes = new List<LOTOOpcao>();
            TodasOpcoes = new List<LOTOOpcao>();
            OpcoesFiltradas = new List<LOTOOpcao>();

            // Any other TipoOpcao value leaves the title unset and all lists empty.
            switch (TipoOpcao)
            {
                case TipoOpcaoLOTO.LocalBloqueio:
                    lblTitulo.Text = LangHelperPCL.GetText("TXTLocaisBloqueioOpcoes");
                    var TodasOpcoesBanco = LOTOAuxiliarRepository.RetornarLocais(OIDEnergia);
                    PopularLista(TodasOpcoesBanco);
                    break;
                case TipoOpcaoLOTO.MetodoBloqueio:
                    lblTitulo.Text = LangHelperPCL.GetText("TXTMetodosExecutarBloqueio");
                    var TodasMetodosBanco = LOTOAuxiliarRepository.RetornarMetodos(OIDEnergia);
                    PopularLista(TodasMetodosBanco);
                    break;
            }
        }

        /// <summary>
        /// Parameterless form used for observations, which are loaded without an energy ID.
        /// </summary>
        public LotoOpcoesPage()
        {
            try
            {
                InitializeComponent();
                TipoOpcao = TipoOpcaoLOTO.Observação;
                ConfigInicial();
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        void ConfigInicial()
        {
            try
            {
                Opcoes = new List<LOTOOpcao>();
                TodasOpcoes = new List<LOTOOpcao>();
                OpcoesFiltradas = new List<LOTOOpcao>();

                lblTitulo.Text = LangHelperPCL.GetText("TXTObservacoes");
                var TodasObsBanco = LOTOAuxiliarRepository.RetornarObservacoes();
                PopularLista(TodasObsBanco);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        void PopularLista(List<LOTOAuxiliar> TodasOpcoesBanco)
        {
            try
            {
                txtOutros.Placeholder = LangHelperPCL.GetText("TXTDigitarTextoLivre");
                txtBuscar.Placeholder = LangHelperPCL.GetText("TXTPesquisar");
                // Each database row becomes an unticked entry that is not marked Outro. A row that
                // throws while being copied is skipped, and the rest still load.
                foreach (var item in TodasOpcoesBanco)
                {
                    try
                    {
                        TodasOpcoes.Add(new LOTOOpcao
                        {
                            Descricao = item.Descricao,
                            Selecionado = false
                        });
                    }
                    catch (Exception) { }
                }

                // Through the setter this makes Opcoes a sorted copy of TodasOpcoes, so later
                // edits must touch both lists.
                Opcoes = TodasOpcoes;

                AtualizarLista();
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var OpcaoClicada = e.Item as LOTOOpcao;

                // A new object with Selecionado flipped replaces the tapped one in both lists,
                // instead of the tapped one being changed in place. For example, a ticked 'Valve'
                // becomes an unticked 'Valve' and keeps its Outro flag.
                var OpcaoInvertida = new LOTOOpcao()
                {
                    Descricao = OpcaoClicada.Descricao,
                    Selecionado = !OpcaoClicada.Selecionado,
                    Outro = OpcaoClicada.Outro
                };

                Opcoes.Remove(OpcaoClicada);
                TodasOpcoes.Remove(OpcaoClicada);
                Opcoes.Add(OpcaoInvertida);
                TodasOpcoes.Add(OpcaoInvertida);
                AtualizarLista();
            }
            catch (System.Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // An empty search restores the full list.
                if(e.NewTextValue == "")
                {
                    Opcoes = TodasOpcoes;
                    AtualizarLista();
                    return;
                }

                // Matching is case-insensitive through ToUpper, so typing 'val' keeps 'Valve' and
                // 'Interval'. The filter always starts from TodasOpcoes, so free-text entries are
                // found too.
                OpcoesFiltradas = TodasOpcoes.Where(x => x.Descricao.ToUpper().Contains(e.NewTextValue.ToUpper())).ToList();
                Opcoes = OpcoesFiltradas.OrderBy(x => x.Descricao).ToList();
                AtualizarLista();
            }
            catch (System.Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void txtOutros_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The add button shows only while the free-text box is not empty; whitespace alone
            // still shows it, and btnOutros_Clicado handles that case.
            btnOutros.IsVisible = e.NewTextValue != "";
        }

        private void btnOutros_Clicado(object sender, EventArgs e)
        {
            try
            {
                // Whitespace-only input clears the box and adds nothing.
                if (txtOutros.Text.Trim() == "")
                {
                    txtOutros.Text = string.Empty;
                    return;
                }

                // Free-text entries start ticked and are marked Outro, which AtualizarLista uses
                // to sort them after the loaded entries.
                var nova = new LOTOOpcao
                {
                    Descricao = txtOutros.Text.Trim(),
                    Selecionado = true,
                    Outro = true
                };

                TodasOpcoes.Add(nova);
                Opcoes.Add(nova);
                txtBuscar.Text = string.Empty;
                txtOutros.Text = string.Empty;
                AtualizarLista();
            }
            catch (System.Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        void AtualizarLista()
        {
            try
            {
                // ItemsSource is cleared before a fresh sorted copy is assigned, so the ListView
                // binds to the new list and its replaced objects. Entries with Outro false come
                // first because false sorts before true, and then each group is ordered by
                // Descricao.
                lvVariaveis.ItemsSource = null;
                lvVariaveis.ItemsSource = Opcoes.OrderBy(x => x.Outro).ThenBy(x => x.Descricao).ToList();
            }
            catch (System.Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        private void VoltarClicked(object sender, System.EventArgs e)
        {
            try
            {
                // This reads from TodasOpcoes, not the currently shown list Opcoes. Only the
                // descriptions of ticked entries are sent.
                var opcoesselecionadas = TodasOpcoes.Where(x => x.Selecionado).Select(x => x.Descricao).ToList();
                // Receivers subscribed to the 'OpcoesSelecionadas' message with App.Mensageira as
                // sender get the list; this method itself does not leave the page.
                MessagingCenter.Send<Mensageira, List<String>>(App.Mensageira, "OpcoesSelecionadas", opcoesselecionadas);
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
            }
        }

        /// <summary>
        /// The hardware back button sends the selection the same way. Returning true tells
        /// Xamarin.Forms the press was handled, so its default back navigation does not run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                VoltarClicked(null, new EventArgs());
                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), ex.Message,
                    LangHelperPCL.GetText("BotaoAlerta"));
                return true;
            }
        }
    }
}
