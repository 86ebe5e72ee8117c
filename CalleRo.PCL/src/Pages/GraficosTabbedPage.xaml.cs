/*
 * Builds a tabbed page with three chart tabs, turns off swipe paging on Android and sets localized
 * tab titles. It then fetches one risk evolution result for the unit on a background task and
 * hands that same object to each tab's CriarGrafico.
 */
using System;
using System.Threading.Tasks;
using xForms = Xamarin.Forms;

namespace CalleRo.PCL.Pages
{
    //Classe - Controle de Páginas que contem as Tabs, Gráficos e Matriz de Risco
    public partial class GraficosTabbedPage : xForms.TabbedPage
    {
        /// <summary>
        /// IDUnidade goes into the request path, followed by the current year and a fixed final
        /// segment of 2.
        /// </summary>
        public GraficosTabbedPage(String IDUnidade)
        {
            try
            {
                InitializeComponent();

                //Retirar a possibilidade de deslizar as páginas em Android
                if(xForms.Device.RuntimePlatform == xForms.Device.Android)
                    xForms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(this.On<xForms.PlatformConfiguration.Android>(),false);

                //Pega o Título das Páginas
                _ColunaPage.Title = Langs.LangHelperPCL.GetText("lblEvolucao");
                _LinhaPage.Title = Langs.LangHelperPCL.GetText("lblFator_Risco");
                _MatrizPage.Title =  Langs.LangHelperPCL.GetText("lblMatriz");

                //Carrega e cria os gráficos
                Task.Run(() =>
                {
                    try
                    {
                    // This runs on a worker task, so the constructor returns before the data
                    // arrives.
                    Domain.Entidades.ObjetosConsulta.EvolucaoSELSAVIO  Evolucao 
                                  = Dados.FatorRiscoService.Get(App.URLServidor + "/ConsultaSELSAVIO/EvolucaoRisco/" + IDUnidade + "/" + DateTime.Now.Year.ToString() + "/2", App.TokenAutenticacao);

                    // All three calls share one try block, so an exception here skips the later
                    // tabs.
                    _ColunaPage.CriarGrafico(Evolucao);
                    _LinhaPage.CriarGrafico(Evolucao);
                    _MatrizPage.CriarGrafico(Evolucao);
                    }
                    catch (Exception ex)
                    {
                        // Errors raised on the worker task are marshalled to the main thread
                        // before the alert is shown.
                        xForms.Device.BeginInvokeOnMainThread(async () => await DisplayAlert("Erro", ex.Message, "OK"));
                    }
                });
            }
            catch (Exception x)
            {
                throw x;
            }
        }

    }
}
