/*
 * Shows the assessments of every task-type unit found beneath the unit of a given assessment
 * result, grouped by task in a list view. The constructor calls IniciarPage, which resets state,
 * fills the shared unit cache if empty, walks the unit tree from the result's unit and hands the
 * tasks found to PopularAssessmentConsultList. That method loads assessments on a background task
 * and binds them on the main thread. Tapping a cell opens an AvaliacaoWCM page, and its save event
 * reloads this page and raises ClickSalvar.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Controls;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace CalleRo.PCL.Pages
{
    public partial class ConsultaAssessmentPage : ContentPage
    {
        /// <summary>
        /// Shared by every recursive BuscarTarefasFilhas call; IniciarPage replaces it before each
        /// walk so a reload does not add the same tasks twice.
        /// </summary>
        private List<Unidade> TarefasEncontradas { get; set; }

        private ResultadoAssessmentUnidade Resultado { get; set; }

        public List<CalleRo.Domain.Entidades.AssessmentWCM.Grids.ResultadoAssessmentUnidadeConsulta> AllWcmAssessments { get; set; }

        private List<AssessmentList> AssessmentConsultList_;
        /// <summary>
        /// Only assigning a new list raises the change notice; adding items does not, so the list
        /// view's ItemsSource is reassigned once loading ends.
        /// </summary>
        public List<AssessmentList> AssessmentConsultList
        {
            get => AssessmentConsultList_;
            set
            {
                AssessmentConsultList_ = value;
                OnPropertyChanged(nameof(AssessmentConsultList));
            }
        }

        public ConsultaAssessmentPage(ResultadoAssessmentUnidade assessment)
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            NavigationPage.SetBackButtonTitle(this, "");

            IniciarPage(assessment);
        }

        /// <summary>
        /// Also run again after a save in the opened evaluation page, rebuilding every list from
        /// scratch.
        /// </summary>
        public void IniciarPage(ResultadoAssessmentUnidade assessment)
        {
            listviewAssessment.GroupHeaderTemplate = new DataTemplate(typeof(CalleRoViewCell));
            Resultado = assessment;
            TarefasEncontradas = new List<Unidade>();

            AssessmentConsultList = new List<AssessmentList>();

            // The cached unit list is loaded once and then read by the tree walk, the hierarchy
            // builder and the tap handler.
            if (Auxiliar.UnidadeAuxiliar.TodasUnidades == null)
                Auxiliar.UnidadeAuxiliar.TodasUnidades = UnidadeRepository.GetAll();

            var Empresa = UnidadeRepository.RetornarUnidadePorID(assessment.Unidade);
            var unidadestarefa = BuscarTarefasFilhas(Empresa);

            PopularAssessmentConsultList(unidadestarefa);
        }

        /// <summary>
        /// Depth-first walk: if the given unit is itself a task, only it is added. Otherwise each
        /// direct child that is a task is added with its hierarchy path, and each other child is
        /// walked recursively. Example: company 1 → area 2 → task 3 adds task 3 when walking area
        /// 2. The shared list is returned at every level.
        /// </summary>
        private List<Unidade> BuscarTarefasFilhas(Unidade unidade)
        {
            var unidades = Auxiliar.UnidadeAuxiliar.TodasUnidades.Where(x => x.Superior == unidade.OID).ToList();

            if (unidade.Tipo == (int)TipoUnidade.Tarefa)
            {
                TarefasEncontradas.Add(unidade);
            }
            else if(unidades != null)
            {                
                foreach (var obj in unidades)
                {
                    if (obj.Tipo == (int)TipoUnidade.Tarefa)
                    {
                        obj._Hierarquia = RetornarHierarquia("", obj);
                        TarefasEncontradas.Add(obj);
                    }
                    else
                    {
                        BuscarTarefasFilhas(obj);
                    }
                }                
            }           

            return TarefasEncontradas;
        }

        /// <summary>
        /// Climbs parents through the cache, prepending each description and " &gt; ", until
        /// Superior is 0 or the parent is not cached, then cuts the last two characters. Task 3
        /// under "Area" (2) under "Emp" (1, Superior 0) gives "Emp &gt; Area " and never includes
        /// the task's own name.
        /// </summary>
        private string RetornarHierarquia(string Descricao, Unidade Unidade)
        {
            Unidade test = null;

            if (Unidade.Superior != 0)
            {
                test = Auxiliar.UnidadeAuxiliar.TodasUnidades.Where(x => x.OID == Unidade.Superior).FirstOrDefault();
            }

            if (test != null)
            {
                return RetornarHierarquia(test.Descricao + " > " + Descricao, test);

            }
            else
            {

                return Descricao.Remove(Descricao.Length - 2);
            }
        }

        private void PopularAssessmentConsultList(List<Unidade> unidadestarefa)
        {
            listviewAssessment.IsVisible = false;
            ACIndicator.IsVisible = true;
            ACIndicator.IsRunning = true;
            AssessmentConsultList = new List<AssessmentList>();

            // Repository work runs off the UI thread; every control change is sent back through
            // BeginInvokeOnMainThread.
            Task.Run(() =>
            {
                try
                {
                    AllWcmAssessments = GridRepository.RetornarUnidadesAssessment(unidadestarefa.Select(x => x.OID).ToList(), Resultado.Classe);


                    // Groups the assessments by unit id; each group's key is the matching task
                    // from the walk, or null if the id matches no task unit.
                    foreach (var item in AllWcmAssessments
                        .GroupBy(a => a.Unidade, (a, b) => new { key = unidadestarefa.Where(y => y.OID == a && y.Tipo == (int)TipoUnidade.Tarefa).FirstOrDefault(), Lista = b.ToList() }).ToList())
                    {
                        AssessmentList newitem = new AssessmentList();

                        newitem.AddRange(item.Lista);

                        newitem.Unidade = item.key;

                        if (newitem.Count > 0)
                        {
                            AssessmentConsultList.Add(newitem);
                        }
                    }

                    // With no groups, the page closes itself instead of showing an empty list.
                    if (AssessmentConsultList == null || AssessmentConsultList.Count <= 0)
                    {
                        Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // Clearing ItemsSource first makes the list view rebuild even if it is
                            // bound again after a reload.
                            listviewAssessment.ItemsSource = null;
                            listviewAssessment.ItemsSource = AssessmentConsultList;
                            listviewAssessment.IsVisible = true;
                            ACIndicator.IsVisible = false;
                            ACIndicator.IsRunning = false;
                        }
                        catch (Exception)
                        {
                            Navigation.PopAsync();
                        }
                    });
                }
                catch (Exception Erro)
                {
                    // A load failure only shows the message; the indicator stays visible and the
                    // list hidden.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert(LangHelperPCL.GetText("TituloAlerta"), "erro:" + Erro.Message, LangHelperPCL.GetText("BotaoAlerta"));
                    });
                }

            });
        }

        /// <summary>
        /// Clears the selection so a row does not stay highlighted and can be tapped again.
        /// </summary>
        private void listviewAssessment_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (listviewAssessment.SelectedItem != null)
            {
                listviewAssessment.SelectedItem = null;
            }
        }

        private void viewCellWCM_Tapped(object sender, EventArgs e)
        {
            // The cell's ClassId carries the assessment OID as text; First throws if no loaded
            // assessment has that id.
            int ID = Convert.ToInt32((sender as ViewCell).ClassId);

            var Assessment = AllWcmAssessments.Where(x => x.OIDWCMAssessment == ID).First();

            Unidade tarefa = Auxiliar.UnidadeAuxiliar.TodasUnidades.Where(x => x.OID == Assessment.Unidade).FirstOrDefault();

            tarefa.TarefaWCM = WCMRepository.GetTarefaWCMByID(tarefa.OID, tarefa.MobileID);

            var hierarquia = tarefa._Hierarquia;

            var empresaSuperior = UnidadeRepository.Get(tarefa.Superior);

            AvaliacaoWCM pagina = new AvaliacaoWCM(tarefa, hierarquia, empresaSuperior, ID);

            pagina.SalvarClicado += Pagina_SalvarClicado;

            // Opens the evaluation on its second tab.
            pagina.CurrentPage = pagina.Children[1];

            Navigation.PushAsync(pagina);
        }

        public delegate void SalvarClick();
        public event SalvarClick ClickSalvar;

        /// <summary>
        /// Reloads this page's data after a save, then tells this page's own listeners.
        /// </summary>
        public void Pagina_SalvarClicado(Unidade Unidade)
        {
            IniciarPage(Resultado);

            ClickSalvar?.Invoke();
        }

        /// <summary>
        /// One list group: the items are the assessments and Unidade is the task used for the group
        /// header; Assessments returns this same instance for binding.
        /// </summary>
        public class AssessmentList : List<CalleRo.Domain.Entidades.AssessmentWCM.Grids.ResultadoAssessmentUnidadeConsulta>
        {
            public Unidade Unidade { get; set; }
            public List<CalleRo.Domain.Entidades.AssessmentWCM.Grids.ResultadoAssessmentUnidadeConsulta> Assessments => this;
        }

        #region Controles

        /// <summary>
        /// Shows the loading overlay and waits 200 ms so it can appear before the page is popped.
        /// </summary>
        private async void CalleRoToolbar_VoltarClicked(object sender, EventArgs e)
        {
            loadingGrid.IsVisible = true;

            await Task.Delay(200);

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Returning true stops the default back navigation; the handler pops the page instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CalleRoToolbar_VoltarClicked(this, new EventArgs());

            return true;
        }

        #endregion
    }
}
