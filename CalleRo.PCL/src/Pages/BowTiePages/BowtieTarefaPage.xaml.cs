/*
 * Shows bowtie tasks grouped into sections by occurrence and control, opens a tapped task for
 * evaluation, and applies the result when that evaluation is saved. The constructor builds the
 * groups once and binds them to lvItens. A tap fetches the editable record off the UI thread, then
 * pushes BowtieAvaliacaoPage and subscribes to its save event. The save handler either removes or
 * replaces the item, rebinds the list and passes the saved bowtie on through EventSalvar. If the
 * last remaining item is removed, the handler closes the page instead of rebinding.
 */
namespace CalleRo.PCL.Pages.BowTiePages
{
    using Dados;
    using Domain.Entidades.BowtieEntidades;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Application = Xamarin.Forms.Application;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BowtieTarefaPage : ContentPage
    {
        /// <summary>
        /// Raised after a save from the evaluation page has been applied here, so the page that
        /// opened this one can react to it.
        /// </summary>
        public delegate void DelegateSalvar(Bowtie bw);
        public event DelegateSalvar EventSalvar;

        private List<BowTieGroupList> BowTieGroups_;
        public List<BowTieGroupList> BowTieGroups
        {
            get { return BowTieGroups_; }
            set { BowTieGroups_ = value; OnPropertyChanged(nameof(BowTieGroups)); }
        }

        public BowtieTarefaPage(List<Bowtie> BowTies)
        {
            InitializeComponent();

            ConfigInical();

            AgruparBowties(BowTies);
        }

        /// <summary>
        /// Groups appear in order of first appearance. Example: A(occ1,ctl1), B(occ2,ctl1),
        /// C(occ1,ctl1) gives the group [A,C], sorted by data then tarefa, and then the group [B].
        /// Only ocorrencia and controle form the key, and the header takes tipoOcorrencia from the
        /// group's first item.
        /// </summary>
        private void AgruparBowties(List<Bowtie> bowTies)
        {
            try
            {
                BowTieGroups = new List<BowTieGroupList>();
                // Works on a copy, so removing grouped items leaves the caller's list unchanged.
                List<Bowtie> bowts = new List<Bowtie>();
                bowts.AddRange(bowTies);

                while (bowts.Count > 0)
                {
                    string _tipoOCorrencia = bowts[0].tipoOcorrencia;
                    string OcorrenciaGrupo = bowts[0].ocorrencia;
                    string ControleGrupo = bowts[0].controle;

                    var newgroup = new BowTieGroupList
                    {
                        BowTieHeader = new Bowtie { ocorrencia = OcorrenciaGrupo, tipoOcorrencia = _tipoOCorrencia, controle = ControleGrupo }
                    };

                    newgroup.AddRange(bowts.Where(x => x.ocorrencia == OcorrenciaGrupo && x.controle == ControleGrupo).ToList().OrderBy(x => x.data).ThenBy(x => x.tarefa));

                    BowTieGroups.Add(newgroup);

                    // Each pass removes at least the item the keys came from, so the loop always
                    // ends.
                    bowts.RemoveAll(x => x.ocorrencia == OcorrenciaGrupo && x.controle == ControleGrupo);
                }

                lvItens.ItemsSource = BowTieGroups;
            }
            catch (Exception) { }
        }

        private void ConfigInical()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                // Reads the main page's size at construction, so the check depends on that page
                // already having been laid out.
                int Width = Convert.ToInt32(Application.Current.MainPage.Width);
                int Height = Convert.ToInt32(Application.Current.MainPage.Height);

                if (Width == 375 && Height == 812) On<iOS>().SetUseSafeArea(false);
            }
        }

        /// <summary>
        /// Each instance is one ListView section with BowTieHeader as its header; Bowties returns
        /// the group itself.
        /// </summary>
        public class BowTieGroupList : List<Bowtie>
        {
            public Bowtie BowTieHeader { get; set; }
            public List<Bowtie> Bowties => this;
        }

        private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            LoadingGrid.IsVisible = true;
            // The short delay gives the loading overlay time to render before the fetch starts.
            await Task.Delay(200);

            await Task.Run(() =>
            {
                try
                {
                    Bowtie BowTieT = e.Item as Bowtie;
                    var BowTie = BowtieService.GetBowtieEdit(BowTieT.id);

                    // Navigation and the selection reset are marshalled back to the main thread;
                    // clearing the selection lets the same row be tapped again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (BowTie == null || BowTie.Result == null) return;

                        BowtieAvaliacaoPage page = new BowtieAvaliacaoPage(BowTie.Result);
                        page.EventSalvar += Page_EventSalvar;

                        Navigation.PushAsync(page);

                        lvItens.SelectedItem = null;
                    });
                }
                catch (Exception) { }
            });

            // The push is only queued on the main thread, so the overlay can hide before the new
            // page appears.
            LoadingGrid.IsVisible = false;
        }

        private void Page_EventSalvar(Bowtie BowT)
        {
            try
            {
                if (BowT == null) return;
                List<BowTieGroupList> bowTieGroups = (this.lvItens.ItemsSource as List<BowTieGroupList>);
                if (bowTieGroups == null) return;
                BowTieGroupList bowTieGroup = bowTieGroups.Where(x => x.BowTieHeader.ocorrencia == BowT.ocorrencia && x.BowTieHeader.controle == BowT.controle).FirstOrDefault();                
                int index = bowTieGroup.IndexOf(bowTieGroup.Where(x => x.id == BowT.id).FirstOrDefault());
                if (bowTieGroup[index] == null) throw new Exception("Bowtie Inexistente (" + BowT.id + ")");

                // A zero conformidade while the login is not pending removes the item; any other
                // result replaces it with the saved version.
                if (App.BowtieLogin.Pendente == false && BowT.conformidade == 0)
                {
                    bowTieGroup.RemoveAt(index);

                    if (bowTieGroup.Count == 0 && bowTieGroups.Exists(x => x.Bowties.Count > 0) == false)
                    {
                        EventSalvar?.Invoke(BowT);
                        this.Navigation.PopAsync();
                        return;
                    }
                }
                else
                {
                    bowTieGroup[index] = BowT;
                }

                //atualiza lista
                lvItens.ItemsSource = null;
                lvItens.ItemsSource = bowTieGroups;

                EventSalvar?.Invoke(BowT);                
            }
            catch (Exception) { }
        }

        private void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            try
            {
                this.Navigation.PopAsync();
            }
            catch (Exception) { }
        }
    }
}
