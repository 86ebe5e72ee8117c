/*
 * Loads the list of login clients on a background task, then fills the bound list on the main
 * thread. It animates its own popup open and closed, and raises an event with the client that was
 * tapped. The client list comes from an address built from App.URLLogin. A client with no Resource
 * gets the download's Resource before the event is raised.
 */
using CalleRo.PCL.Dados;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL.Controls.Auth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VWClientesCalleRoAzure : ContentView
	{
        public delegate void DelegateClienteSelecionado(Domain.Entidades.Auth.OAuthSettingsClient OAuthSettings);

        public event DelegateClienteSelecionado EventClientSelecionado;

        Domain.Entidades.Auth.ClienteDownload _ClienteDownload;

        public Domain.Entidades.Auth.ClienteDownload ClienteDownload
        {
            get { return _ClienteDownload; }
            set { _ClienteDownload = value; }
        }

        List<Domain.Entidades.Not_Mapped.ListaGenerica> _Lista;

        public List<Domain.Entidades.Not_Mapped.ListaGenerica> Lista
        {
            get { return _Lista; }
            set
            {
                _Lista = value;

                OnPropertyChanged("Lista");
            }
        }

        public VWClientesCalleRoAzure()
		{
			InitializeComponent();

            // Loading runs on a thread-pool task so the constructor doesn't wait on the network;
            // errors are swallowed inside CarregarDados.
            Task.Run(() => { 
                CarregarDados(); 
            });
        }

        public async void CarregarDados()
        {
            try
            {
                // The path segment "SELSAVIO/ws/api/" or "SELSAVIO/wsdev/api/" in the login URL is
                // replaced with "azure.json", so the file is read from the same base address.
                ClienteDownload = await AuthService.GetClientesLoginAzure(App.URLLogin.Replace("SELSAVIO/ws/api/", "azure.json").Replace("SELSAVIO/wsdev/api/", "azure.json"));

                // Lista raises PropertyChanged for bindings, so it is filled on the main thread.
                Device.BeginInvokeOnMainThread(PreencherData);
            }
            catch (Exception ex)
            {
            }
        }

        public async void PreencherData()
        {
            // A null download or an empty client list leaves Lista as it was.
            if (ClienteDownload != null && ClienteDownload.Clientes.Count > 0)
            {
                // Data keeps the original client object so ListView_ItemSelected can get it back.
                Lista = ClienteDownload.Clientes.Select(x => new Domain.Entidades.Not_Mapped.ListaGenerica()
                {
                    Descricao = x.Nome,
                    Imagem = x.Logo,
                    Data = x,
                }).ToList();

                // Assigning a new copy raises a second change notification with a new list
                // instance.
                Lista = new List<Domain.Entidades.Not_Mapped.ListaGenerica>(Lista);
            }
        }

        public async void AbrirPopup()
        {
            try
            {
                this.IsVisible = true;

                await Task.Delay(100);

                // Each await finishes before the next starts, so the shadow, panel fade, panel
                // bounds and close button follow in order.
                await Sombra.FadeTo(0.3, 100);

                await PainelAzureLogin.FadeTo(1, 100);

                // ParametroAnimacao holds the open bounds; FecharPopup uses
                // ParametroAnimacaoFechado for the closed bounds.
                await PainelAzureLogin.LayoutTo(new Rectangle(ParametroAnimacao.X, ParametroAnimacao.Y, ParametroAnimacao.Width, ParametroAnimacao.Height), 200);

                await Task.Delay(300);

                await BTNFecharPainelAzure.FadeTo(1, 300);
            }
            catch (Exception ex)
            {

            }
        }

        public async void FecharPopup()
        {
            try
            {
                // These steps run in the reverse order of AbrirPopup and end by hiding the view.
                await BTNFecharPainelAzure.FadeTo(0, 100);

                await Task.Delay(100);

                await PainelAzureLogin.LayoutTo(new Rectangle(ParametroAnimacaoFechado.X, ParametroAnimacaoFechado.Y, ParametroAnimacaoFechado.Width, ParametroAnimacaoFechado.Height), 200);

                await PainelAzureLogin.FadeTo(0, 100);

                await Sombra.FadeTo(0, 100);

                await Task.Delay(500);

                this.IsVisible = false;
            }
            catch (Exception ex)
            {
                // If an animation throws, the view is hidden at once.
                this.Opacity = 0;
                this.IsVisible = false;
            }
        }

        private void BTNFecharLoginAzure_Tapped(object sender, EventArgs e)
        {
            FecharPopup();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end calls this handler again with null; this return
            // ends that second call.
            if (e.SelectedItem == null)
                return;

            var item = e.SelectedItem as Domain.Entidades.Not_Mapped.ListaGenerica;

            if (item != null && item.Data is Domain.Entidades.Auth.OAuthSettingsClient)
            {
                var client = (Domain.Entidades.Auth.OAuthSettingsClient)item.Data;

                // Example: a client Resource of "" with a download Resource of "X" becomes "X".
                // This changes the client object stored in Lista.
                client.Resource = string.IsNullOrEmpty(client.Resource) && ClienteDownload != null ? ClienteDownload.Resource : client.Resource;

                if (EventClientSelecionado != null)
                    EventClientSelecionado(client);
            }

            // Resetting the selection lets the same client be tapped again.
            LVItemSelected.SelectedItem = null;
        }
	}
}
