/*
 * Sets up the app at startup and holds the static state shared across the app: the logged-in user,
 * the auth token, sync flags and errors, and the internet status. The constructor opens the local
 * SQLite file through platform services and creates the tables. It then compares the stored app
 * version and build with the device's, reads the last sync time from storage and shows the login
 * page. OnSleep logs a sleep that happens during a sync, and OnResume clears a user who has
 * expired and broadcasts that event.
 */
using Plugin.DeviceInfo;
using CalleRo.Domain;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.BowtieEntidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.PCL.Auxiliar;
using CalleRo.PCL.Banco;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.Generico;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Pages;
using CalleRo.PCL.Pages.TESTES;
using SQLite.Net;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalleRo.PCL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Instance field, unlike the static state around it; it is opened in the constructor
        /// before the tables are created.
        /// </summary>
        public SQLiteConnection database;

        /// <summary>
        /// Raised by the Internet setter on every assignment, even when the value has not changed.
        /// </summary>
        public static event AlteracaoInternetDelegate InternetAlteradaStatus;
        public delegate void AlteracaoInternetDelegate(bool Status);


        public static ObservableCollection<Unidade> HirarquiaMenuEmpresa;
        public static Usuario UsuarioLogado;

        public static List<string> PermissoesTelasAlteradas;

        public static string TokenAutenticacao;

        public static string StatusMessageManutencao;
        public static string _URLServidor = "https://servidor.example/app/ws/api/";
        public static string URLServidor
        {
            get { return _URLServidor; }
            set { _URLServidor = value; }
        }


        /// <summary>
        /// Set to true by CompararVersoesAplicativo when the version or build differs from the
        /// stored one or is missing; nothing here resets it.
        /// </summary>
        public static bool AtualizaDados;
        public static bool ServidorEmManutencao = false;
        public static string URLLogin = "https://servidor.example/app/ws/api/";

        public static JustificativaAlteracao JustificativaAlteracao;
        public static bool Sincronizando;

        public static DateTime UltimaSync { get; set; }
        public static List<string> ListaTempoSinc { get; set; }

        public static bool EnviandoBug;
        public static bool HasSyncError;
        public static List<SyncErrorResult> ErrorMessage;
        private static bool _Intenet;
        public static bool Internet
        {
            get { return _Intenet; }
            // Stores the value first and then notifies subscribers with it; the null-conditional
            // call skips the event when nobody has subscribed.
            set
            {
                _Intenet = value;
                InternetAlteradaStatus?.Invoke(value);
            }

        }

        public static bool SimularNetDesligada { get; set; }

        public static Mensageira Mensageira { get; set; }

        public static bool LoginExpirado { get; set; }

        public static BowtieLogin BowtieLogin { get; set; }
        public App()
        {
            try
            {
                SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");
                InitializeComponent();
                DependencyService.Get<IBateriaService>().KeepAwake();

                // These collections and objects are created before MainPage is assigned, so they
                // are non-null once the login page exists.
                ListaTempoSinc = new List<string>();

                ErrorMessage = new List<SyncErrorResult>();

                JustificativaAlteracao = new JustificativaAlteracao();

                PermissoesTelasAlteradas = new List<string>();

                Mensageira = new Mensageira();

                ISQLiteFile txtSQLite = DependencyService.Get<ISQLiteFile>();

                // The database file banco.db3 lives in the directory the platform service reports,
                // and the connection is opened before AuxiliarRepository.CreateTables runs.
                database = new SQLiteConnection(txtSQLite.Platforma,
                    Path.Combine(txtSQLite.DiretorioDb, "banco.db3"));

                AuxiliarRepository.CreateTables();

                IDisco disco = DependencyService.Get<IDisco>();

                CompararVersoesAplicativo();

                object UltimaSyncDisco = disco.RetornaDisco("UltimaSync");

                // With nothing stored this becomes 1 January 1900, a date earlier than any real
                // sync; otherwise the stored object is converted with Convert.ToDateTime.
                UltimaSync = (UltimaSyncDisco == null) ? new DateTime(1900, 1, 1, 0, 0, 0) : Convert.ToDateTime(UltimaSyncDisco);

                this.MainPage = new LoginPage();

            }
            catch (Exception ex)
            {
                // The error is written to debug output and then rethrown, so a startup failure
                // still stops construction.
                System.Diagnostics.Debug.WriteLine(ex);
                throw;
            }
        }


        /// <summary>
        /// Função será utilizada para checkar a versão atual do banco e build.
        /// </summary>
        public void CompararVersoesAplicativo()
        {
            IDisco disco = DependencyService.Get<IDisco>();

            object dbConfigVersionDisco = disco.RetornaDisco("VersaoAtual");
            object dbBuildVersionDisco = disco.RetornaDisco("BuildAtual");

            // Both sides are compared as strings, and any missing key counts as a change. For
            // example, a stored build of "5" against a current build of "6" leads to new values
            // being saved and AtualizaDados being set.
            if (dbBuildVersionDisco == null ||
                dbConfigVersionDisco == null ||
                dbBuildVersionDisco.ToString() != CrossDeviceInfo.Current.AppBuild.ToString() ||
                dbConfigVersionDisco.ToString() != CrossDeviceInfo.Current.AppVersion.ToString())
            {
                // The current version and build are written back, so the next launch with the same
                // build does not enter this branch again.
                disco.SalvarDisco(true, "Login");
                disco.SalvarDisco(CrossDeviceInfo.Current.AppVersion, "VersaoAtual");
                disco.SalvarDisco(CrossDeviceInfo.Current.AppBuild, "BuildAtual");

                AtualizaDados = true;
            }
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            if (Sincronizando)
            {
                // Logs only when a sync is in progress; the message carries the app version, the
                // current time and the "Mobile" source.
                AuxiliarGeral.SalvarLogErroBanco("Celular entrou em modo de descanso enquanto sincronizava-- Versao aplicativo: " + CrossDeviceInfo.Current.AppVersion, DateTime.Now, "Mobile");
            }
        }


        protected override void OnResume()
        {
            // Expiry is checked only for users that can expire; an expired user is cleared and
            // "UsuarioExpirado" is sent with Mensageira as the sender.
            if (UsuarioAuxiliar.CheckarUsuarioExpiravel(UsuarioLogado))
            {
                if (UsuarioAuxiliar.CheckarUsuarioExpirado(UsuarioLogado))
                {
                    UsuarioLogado = null;

                    MessagingCenter.Send(Mensageira, "UsuarioExpirado");
                }
            }
            
        }
    }
}
