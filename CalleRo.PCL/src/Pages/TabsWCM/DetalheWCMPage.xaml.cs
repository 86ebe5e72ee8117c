/*
 * Shows the WCM task header for one unit. AdicionarConfiguracoesPage fills labels with the
 * hierarchy, title, risk totals, maxima, improvement percentage and reference text, and loads the
 * motive picker from WCMRepository. The getters return the edited reference and the chosen motive
 * OID. Editing starts disabled and is switched by LockUnlockControls or AlterarPermissaoDeAvaliar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.Domain.Entidades;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Pages.TabsWCM
{
    public partial class DetalheWCMPage : ContentPage
    {
        public DetalheWCMPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");

            // The picker and the reference field start disabled until a caller grants permission.
            LockUnlockControls(false);
        }

        public bool PermissaoAlteracao { get; set; }

        public void AdicionarConfiguracoesPage(Unidade Objeto, string Hierarquia)
        {
            TXTHierarquia.Text = Hierarquia;
            LBLTituloTarefa.Text = Objeto.Descricao;
            // Puts a localized caption before the text the label already holds, then appends the
            // value; for example, caption + existing text + 12.
            LBLRiscoTotalAntes.Text = LangHelperPCL.GetText("Riscototal") + LBLRiscoTotalAntes.Text + Objeto.TarefaWCM.RiscoTotalAntes.ToString();
            LBLRiscoTotalDepois.Text = LangHelperPCL.GetText("Riscototal") + LBLRiscoTotalDepois.Text + Objeto.TarefaWCM.RiscoTotalDepois.ToString();
            LBLMelhorias.Text = Objeto.TarefaWCM.PercentualMelhoria.ToString() + "%";
            LBLMaxRiscoAntes.Text = LangHelperPCL.GetText("Maximototal") + LBLMaxRiscoAntes.Text + Objeto.TarefaWCM.MaiorRiscoAntes.ToString();
            LBLMaxRiscoDepois.Text = LangHelperPCL.GetText("Maximototal") + LBLMaxRiscoDepois.Text + Objeto.TarefaWCM.MaiorRiscoDepois.ToString();
            LBLDataPlanoAcao.Text = Objeto.TarefaWCM.UsuarioAlteracao;
            TXTReference.Text = Objeto.TarefaWCM.ReferenciaRiscoLegal;

            List<MotivoPrediction> Lista = WCMRepository.GetMotivoPrediction();
            // Preselects the motive whose OID matches the task's Motivo; FirstOrDefault gives null
            // when none matches.
            MotivoPrediction Item = Lista != null && Lista.Count() >= 0 ? Lista.Where(x => x.OID == Objeto.TarefaWCM.Motivo).FirstOrDefault() : null;

            PkMotivo.ItemsSource = Lista;
            PkMotivo.SelectedItem = Item != null ? Item : null;
        }
        public string GetReferencia()
        {
            return TXTReference.Text;
        }
        /// <summary>
        /// Returns the selected motive's OID; with no selection it returns the OID of a newly
        /// constructed MotivoPrediction.
        /// </summary>
        public int GetMotivoID()
        {
            MotivoPrediction Item = new MotivoPrediction();

            if (PkMotivo.SelectedItem != null)
            {
                Item = PkMotivo.SelectedItem as MotivoPrediction;
            }

            return Item.OID;
        }
        /// <summary>
        /// Switches the same two inputs as LockUnlockControls.
        /// </summary>
        public void AlterarPermissaoDeAvaliar(bool Enable)
        {
            PkMotivo.IsEnabled = Enable;
            TXTReference.IsEnabled = Enable;
        }
        public void LockUnlockControls(bool permissao)
        {
            PkMotivo.IsEnabled = permissao;
            TXTReference.IsEnabled = permissao;
        }
    }
}
