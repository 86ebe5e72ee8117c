using System;
using System.IO;
using CalleRo.Host;
using CalleRo.Host.Dependencias;
using CalleRo.Host.Plataforma;
using CalleRo.PCL;
using Xamarin.Forms;

namespace CalleRo.Tests.Suporte
{
    /// <summary>
    /// The app as the start program joins it (003's platform part and services), against stubs/Server.
    /// The repositories keep the first database they open, so the whole process shares one data folder.
    /// </summary>
    public static class AppTeste
    {
        static readonly TimeSpan Calma = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan EsperaMaxima = TimeSpan.FromSeconds(20);
        static readonly string PastaDados = Path.Combine(Path.GetTempPath(), "callero-tests-" + Guid.NewGuid().ToString("N"));

        public static PlataformaHost Plataforma { get; private set; }

        public static Tela Tela { get; private set; }

        /// <summary>
        /// A fresh App (as after a cold start) with the device's stored data kept, pointed at the server.
        /// </summary>
        public static Tela Iniciar(Servidor servidor = null)
        {
            servidor = servidor ?? Servidor.Compartilhado;
            if (Plataforma == null)
            {
                Plataforma = PlataformaHost.Iniciar();
                Registro.Registrar(PastaDados);
                Tela = new Tela(Plataforma);
            }
            Environment.SetEnvironmentVariable("CALLERO_REACHABLE_HOST", servidor.HostPorta);
            App.URLLogin = servidor.URLLogin;
            Program.IniciarApp(Plataforma);
            Aguardar();
            return Tela;
        }

        /// <summary>Signs in from LoginPage with the given seed user.</summary>
        public static Tela Logar(string usuario, string senha, Servidor servidor = null)
        {
            Iniciar(servidor);
            Tela.Digitar("txtLoginUsername", usuario);
            Tela.Digitar("txtLoginPassword", senha);
            Tela.Tocar("btnBasicLogin");
            Aguardar();
            return Tela;
        }

        /// <summary>Lets the main loop run until it has been quiet for a moment.</summary>
        public static void Aguardar() => Plataforma.Laco.AguardarOcioso(Calma, EsperaMaxima);

        /// <summary>The alert or action sheet the app opens next.</summary>
        public static Dialogo Dialogo() => Plataforma.AguardarDialogo(EsperaMaxima);

        /// <summary>The page on top, read on the main loop.</summary>
        public static Page Topo() => Plataforma.Laco.Invocar(() => PlataformaHost.PaginaNoTopo());
    }
}
