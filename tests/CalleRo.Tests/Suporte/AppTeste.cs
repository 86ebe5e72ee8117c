using System;
using System.IO;
using System.Linq;
using CalleRo;
using CalleRo.Host;
using CalleRo.Host.Dependencias;
using CalleRo.Host.Plataforma;
using CalleRo.PCL;
using CalleRo.PCL.Banco.Repositorios.Generico;
using CalleRo.PCL.Dependency;
using Xamarin.Forms;

namespace CalleRo.Tests.Suporte
{
    /// <summary>
    /// The app as the start program joins it (CalleRo.Host's platform part and services), against stubs/Server.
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
            Preparar();
            // A new start has none of the previous run's alerts open.
            foreach (var dialogo in Plataforma.DialogosAbertos)
                Plataforma.Responder(dialogo, d => { if (d.Alerta != null) d.Alerta.SetResult(false); else d.Folha.SetResult(d.Folha.Cancel); });
            Environment.SetEnvironmentVariable("CALLERO_REACHABLE_HOST", servidor.HostPorta);
            App.URLLogin = servidor.URLLogin;
            Program.IniciarApp(Plataforma);
            Aguardar();
            return Tela;
        }

        static string ultimoLogado;

        /// <summary>The platform and the device services, once per process.</summary>
        static void Preparar()
        {
            if (Plataforma != null)
                return;
            Plataforma = PlataformaHost.Iniciar();
            Registro.Registrar(PastaDados);
            Tela = new Tela(Plataforma);
        }

        /// <summary>
        /// Signs in from LoginPage with the given seed user. The stored session is ended first (so the
        /// login form shows); when the user differs from the last one, the device starts empty, as a
        /// new phone would (no switch-user question).
        /// </summary>
        public static Tela Logar(string usuario, string senha, Servidor servidor = null)
        {
            Preparar();
            if (ultimoLogado != usuario)
                DispositivoNovo();
            Plataforma.Laco.Invocar(() => DependencyService.Get<ISalvaUsuario>().Logout());
            ultimoLogado = usuario;
            Iniciar(servidor);
            Tela.Digitar("txtLoginUsername", usuario);
            Tela.Digitar("txtLoginPassword", senha);
            Tela.Tocar("btnBasicLogin");
            // The sign-in waits on the server: done when the login page is gone or answers with an alert.
            var fim = DateTime.UtcNow + EsperaMaxima;
            do
                Aguardar();
            while (Topo() is LoginPage && Plataforma.DialogoNoTopo == null && DateTime.UtcNow < fim);
            return Tela;
        }

        /// <summary>Empty tables, no saved or last user, none of the app's stored keys (IDisco) and no last sync time on the device.</summary>
        public static void DispositivoNovo()
        {
            Preparar();
            Plataforma.Laco.Invocar(() =>
            {
                AuxiliarRepository.DropTables();
                AuxiliarRepository.CreateTables();
                DependencyService.Get<ISalvaUsuario>().Logout();
                ((Disco)DependencyService.Get<IDisco>()).RemoverDisco("UltimaSync");
            });
            File.Delete(Path.Combine(PastaDados, "usuario", "ultimo_usuario.txt"));
            foreach (var chave in Directory.GetFiles(Path.Combine(PastaDados, "disco")))
                File.Delete(chave);
            File.Delete(Path.Combine(PastaDados, "ultimo_sync.txt"));
            ultimoLogado = null;
        }

        /// <summary>Lets the main loop run until it has been quiet for a moment.</summary>
        public static void Aguardar() => Plataforma.Laco.AguardarOcioso(Calma, EsperaMaxima);

        /// <summary>The alert or action sheet the app opens next.</summary>
        public static Dialogo Dialogo() => Plataforma.AguardarDialogo(EsperaMaxima);

        /// <summary>Waits until a page of type T is on top (navigation finishes after the tap returns).</summary>
        public static void Ate<T>() where T : Page
        {
            var fim = DateTime.UtcNow + EsperaMaxima;
            while (!(Topo() is T) && DateTime.UtcNow < fim)
                System.Threading.Thread.Sleep(50);
        }

        /// <summary>The row of a list on the page on top whose text contains the given text, waited for as long as EsperaMaxima.</summary>
        public static int Linha(string lista, string texto)
        {
            int linha = -1;
            var fim = DateTime.UtcNow + EsperaMaxima;
            while (!Plataforma.Laco.Invocar(() =>
            {
                var linhas = Tela.Descrever().Split('\n').SkipWhile(l => !l.Contains("[list] " + lista)).Skip(1)
                    .TakeWhile(l => l.StartsWith("      ")).ToList();
                linha = linhas.FindIndex(l => l.Contains(texto));
                return linha >= 0;
            }))
            {
                if (DateTime.UtcNow > fim)
                    throw new TimeoutException("condition not met:\n" + Tela.Descrever());
                System.Threading.Thread.Sleep(50);
            }
            return linha;
        }

        /// <summary>The page on top, read on the main loop.</summary>
        public static Page Topo() => Plataforma.Laco.Invocar(() => PlataformaHost.PaginaNoTopo());
    }
}
