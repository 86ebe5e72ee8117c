using System;
using Plugin.Connectivity;
using Plugin.DeviceInfo;
using CalleRo.PCL.Dependency;
using Xamarin.Forms;

namespace CalleRo.PCL.Auxiliar
{
    public static class InternetAuxiliar
    {
		public static bool ContemConexao
		{
			get
			{
				return CrossConnectivity.Current.IsConnected;
			}
		}
		#region CheckarConexaoInternet
        /// <summary>
        /// Método que checa se está conectado a internet, e se está acessivel ao servidor. Verifica no google.
        /// </summary>
		public async static void CheckarConexao()
		{
			// Outside iOS the connectivity plugin is used: when connected, a 5-second reachability
			// check decides App.Internet. The menu switch (SimularNetDesligada) counts as no connection.
			if (Device.RuntimePlatform != Device.iOS)
			{
				if (CrossConnectivity.Current.IsConnected && !App.SimularNetDesligada)
				{
					App.Internet = await CrossConnectivity.Current.IsRemoteReachable("https://www.google.com.br/", 80, 5000);
				}
				else {
					App.Internet = false;

					if (App.Sincronizando)
					{
 						// Losing the connection while a sync is running is written to the sync
 						// error log, with the app version, for support reports.
 						AuxiliarGeral.SalvarLogErroBanco("A internet caiu durante o sincronismo -- Versao aplicativo: " + CrossDeviceInfo.Current.AppVersion,
						                                 DateTime.Now, "Mobile");
					}
				}
			}
			else {
				// On iOS the check goes through the platform ICheckConnection service instead.
				App.Internet = !App.SimularNetDesligada && DependencyService.Get<ICheckConnection>().CheckInternet("https://www.google.com.br/");

				if (!App.Internet && App.Sincronizando)
				{
					AuxiliarGeral.SalvarLogErroBanco("A internet caiu durante o sincronismo -- Versao aplicativo: " + CrossDeviceInfo.Current.AppVersion,
						DateTime.Now, "Mobile");
				}

			}

			// Removing before adding keeps exactly one handler, even though every connectivity
			// change calls this method again.
			CrossConnectivity.Current.ConnectivityChanged -= ConectividadeAlterada;
			CrossConnectivity.Current.ConnectivityChanged += ConectividadeAlterada;
		}

		static void ConectividadeAlterada(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
		{
			CheckarConexao();
		}
		#endregion
    }
}
