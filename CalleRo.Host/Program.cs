// The start: does what Forms.Init and the phone head would do, then shows the app on a text
// screen. Settings: URLLogin (server address), CALLERO_DATA (data folder),
// CALLERO_REACHABLE_HOST (host:port standing in for the outside host the app probes).
using System;
using System.Linq;
using CalleRo.Host.Dependencias;
using CalleRo.Host.Plataforma;
using CalleRo.PCL;
using Xamarin.Forms;

namespace CalleRo.Host
{
    public static class Program
    {
        public const string URLLoginPadrao = "http://127.0.0.1:5080/SELSAVIO/ws/api/";

        static readonly TimeSpan Calma = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan EsperaMaxima = TimeSpan.FromSeconds(10);

        public static int Main()
        {
            var plataforma = PlataformaHost.Iniciar();
            var tela = new Tela(plataforma);
            plataforma.DialogoAberto += dialogo => Console.WriteLine(dialogo);
            plataforma.Laco.ErroNaoTratado += ex => Console.WriteLine($"[unhandled exception] {ex}");

            Registro.Registrar();
            App.URLLogin = Environment.GetEnvironmentVariable("URLLogin") ?? URLLoginPadrao;

            try
            {
                IniciarApp(plataforma);
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine($"[app start failed] {ex.Message}: {ex.InnerException}");
            }
            Mostrar(plataforma, tela);

            string linha;
            while ((linha = Console.ReadLine()) != null)
            {
                linha = linha.Trim();
                if (linha.Length == 0)
                    continue;
                if (Console.IsInputRedirected)
                    Console.WriteLine($"> {linha}");
                if (linha == "quit")
                    break;
                try
                {
                    Executar(plataforma, tela, linha);
                }
                catch (InvalidOperationException ex)
                {
                    Console.WriteLine($"! {ex.Message}");
                }
                catch (Exception ex)
                {
                    // Thrown by the app's own handler of the tapped control (a phone app would crash here).
                    Console.WriteLine($"[unhandled exception] {ex}");
                }
                Mostrar(plataforma, tela);
            }
            // Leaving the app: the phone tells it it goes to sleep.
            plataforma.Laco.Invocar(() => Application.Current?.SendSleep());
            return 0;
        }

        /// <summary>
        /// <c>new App()</c> on the main loop, made the current application and started, as the
        /// phone head does. App() swallows its own exceptions: when it sets no main page, the
        /// first exception it met is thrown as the inner exception.
        /// </summary>
        public static App IniciarApp(PlataformaHost plataforma) => plataforma.Laco.Invocar(() =>
        {
            Exception primeiroErro = null;
            EventHandler<System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs> observar =
                (s, e) => primeiroErro = primeiroErro ?? e.Exception;
            AppDomain.CurrentDomain.FirstChanceException += observar;
            App app;
            try
            {
                app = new App();
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException -= observar;
            }

            Application.Current = app;
            if (app.MainPage == null)
                throw new InvalidOperationException("App() set no main page", primeiroErro);
            app.SendStart();
            return app;
        });

        static void Mostrar(PlataformaHost plataforma, Tela tela)
        {
            plataforma.Laco.AguardarOcioso(Calma, EsperaMaxima);
            Console.Write(tela.Descrever());
        }

        static void Executar(PlataformaHost plataforma, Tela tela, string linha)
        {
            var partes = linha.Split(new[] { ' ' }, 2);
            var comando = partes[0];
            var resto = partes.Length > 1 ? partes[1].Trim() : "";

            switch (comando)
            {
                case "show":
                    return;
                case "tap":
                    // "tap LIST N WHAT [K]" taps WHAT inside row N (the K-th if several); "tap LIST N" taps row N
                    // of a list; otherwise the rest is the view's name or text.
                    var palavras = resto.Split(' ');
                    if (palavras.Length >= 3 && int.TryParse(palavras[1], out var linhaDentro) && tela.Achar(resto) == null)
                    {
                        var ocorrencia = 0;
                        var fim = palavras.Length > 3 && int.TryParse(palavras[palavras.Length - 1], out ocorrencia) ? palavras.Length - 1 : palavras.Length;
                        tela.TocarNaLinha(palavras[0], linhaDentro, string.Join(" ", palavras, 2, fim - 2), ocorrencia);
                        return;
                    }
                    var ultimo = resto.LastIndexOf(' ');
                    if (ultimo > 0 && int.TryParse(resto.Substring(ultimo + 1), out var linhaLista)
                        && tela.Achar(resto) == null)
                        tela.TocarLinha(resto.Substring(0, ultimo), linhaLista);
                    else
                        tela.Tocar(Exigir(resto, "tap NAME"));
                    return;
                case "menu":
                    // "menu LIST N ITEM": long-press row N of a list and tap its context action ITEM.
                    var partesMenu = resto.Split(new[] { ' ' }, 3);
                    if (partesMenu.Length != 3 || !int.TryParse(partesMenu[1], out var linhaMenu))
                        throw new InvalidOperationException("usage: menu LIST N ITEM");
                    tela.MenuDaLinha(partesMenu[0], linhaMenu, partesMenu[2]);
                    return;
                case "tab":
                    if (!int.TryParse(resto, out var aba))
                        throw new InvalidOperationException("usage: tab N");
                    tela.Aba(aba);
                    return;
                case "drag":
                    var arraste = resto.Split(' ');
                    if (arraste.Length != 3 || !int.TryParse(arraste[1], out var de) || !int.TryParse(arraste[2], out var para))
                        throw new InvalidOperationException("usage: drag LIST N M");
                    tela.Arrastar(arraste[0], de, para);
                    return;
                case "type":
                    var nomeTexto = resto.Split(new[] { ' ' }, 2);
                    tela.Digitar(Exigir(nomeTexto[0], "type NAME TEXT"), nomeTexto.Length > 1 ? nomeTexto[1] : "");
                    return;
                case "pick":
                    var nomeIndice = resto.Split(' ');
                    if (nomeIndice.Length != 2 || !int.TryParse(nomeIndice[1], out var item))
                        throw new InvalidOperationException("usage: pick NAME N");
                    tela.Escolher(nomeIndice[0], item);
                    return;
                case "ok":
                    plataforma.AguardarDialogo(EsperaMaxima);
                    tela.Ok();
                    return;
                case "cancel":
                    plataforma.AguardarDialogo(EsperaMaxima);
                    tela.Cancelar();
                    return;
                case "choose":
                    if (!int.TryParse(resto, out var opcao))
                        throw new InvalidOperationException("usage: choose N");
                    plataforma.AguardarDialogo(EsperaMaxima);
                    tela.Opcao(opcao);
                    return;
                case "back":
                    tela.Voltar();
                    return;
                case "resume":
                    // The app goes to the background and comes back, as when the phone's user switches away and back.
                    plataforma.Laco.Invocar(() => { Application.Current.SendSleep(); Application.Current.SendResume(); });
                    return;
                default:
                    throw new InvalidOperationException("commands: show, tap NAME, tap LIST N, tap LIST N WHAT [K], tap TEXT N, menu LIST N ITEM, tab N, drag LIST N M, type NAME TEXT, pick NAME N, ok, cancel, choose N, back, resume, quit");
            }
        }

        static string Exigir(string valor, string uso) =>
            string.IsNullOrEmpty(valor) ? throw new InvalidOperationException($"usage: {uso}") : valor;
    }
}
