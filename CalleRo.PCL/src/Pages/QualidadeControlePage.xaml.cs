/*
 * Lists quality-control entries loaded from QualidadeControleRepository, and on selection writes
 * the entry's Portuguese description onto a button supplied by the caller. It then raises
 * ItemSelecionado with the chosen entry and pops itself from the navigation stack.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.EvenArgs;

namespace CalleRo.PCL.Pages
{
    public partial class QualidadeControlePage : ContentPage
    {
        private Button _trocarTextoButton;
        public event OnItemSelecionado ItemSelecionado;

        public delegate void OnItemSelecionado(object sender, QualidadeItemSelecionadoEventArgs e);

        public QualidadeControlePage(Button TrocarTextoButton)
        {
            InitializeComponent();
            // The caller's button is kept so the selection can update the caller's view.
            this._trocarTextoButton = TrocarTextoButton;
            List<QualidadesControle> Qualidades = QualidadeControleRepository.Get();
            this.lstQualidade.ItemsSource = Qualidades;
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var QualidadeSelecionada = (QualidadesControle)e.SelectedItem;
            _trocarTextoButton.Text = QualidadeSelecionada.Descricao_ptBR;

            // An empty description leaves the button white, while a filled one turns it grey.
            _trocarTextoButton.BackgroundColor = String.IsNullOrEmpty(_trocarTextoButton.Text) ? Color.White : Color.FromHex("#e6e6e6");
            
            // The event fires before the pop, so subscribers run while this page is still on the
            // stack.
            ItemSelecionado?.Invoke(this, new QualidadeItemSelecionadoEventArgs { QualidadeSelecionada = QualidadeSelecionada });
            this.Navigation.PopAsync(animated: true);
        }
    }
}
