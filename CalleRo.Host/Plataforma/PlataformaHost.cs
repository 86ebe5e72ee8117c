// Stand-in for the phone platform's part of Xamarin.Forms (what Forms.Init and the platform's
// renderers do): Device.PlatformServices on one main-thread loop, Device.Info, the system
// resources, alerts and action sheets kept for the text screen to answer, and pages marked
// platform-enabled and told they appear/disappear as they come to the top. It draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleRo.Host.Plataforma
{
    public sealed class PlataformaHost : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        static readonly PropertyInfo propIsPlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        readonly List<Dialogo> dialogos = new List<Dialogo>();
        List<Page> paginasVisiveis = new List<Page>();

        public LacoPrincipal Laco { get; } = new LacoPrincipal();

        /// <summary>Raised on the loop thread when an alert or action sheet opens.</summary>
        public event Action<Dialogo> DialogoAberto;

        /// <summary>Raised on the loop thread when the page on top changes.</summary>
        public event Action<Page> PaginaMudou;

        PlataformaHost() { }

        /// <summary>The platform part installed in this process, if any.</summary>
        public static PlataformaHost Atual { get; private set; }

        /// <summary>
        /// Installs the platform part (once per process; later calls return the same one), before
        /// any Xamarin.Forms object is made.
        /// </summary>
        public static PlataformaHost Iniciar()
        {
            if (Atual != null)
                return Atual;
            var plataforma = Atual = new PlataformaHost();
            Device.PlatformServices = plataforma;
            Device.Info = new InfoDispositivo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();

            MessagingCenter.Subscribe<Page, AlertArguments>(plataforma, Page.AlertSignalName,
                (pagina, args) => plataforma.Abrir(new Dialogo(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(plataforma, Page.ActionSheetSignalName,
                (pagina, args) => plataforma.Abrir(new Dialogo(args)));

            plataforma.Laco.AposExecutar += plataforma.AtualizarPaginas;
            return plataforma;
        }

        #region Alerts and action sheets

        void Abrir(Dialogo dialogo)
        {
            lock (dialogos)
                dialogos.Add(dialogo);
            DialogoAberto?.Invoke(dialogo);
        }

        /// <summary>The open alerts and action sheets, the last one on top.</summary>
        public IReadOnlyList<Dialogo> DialogosAbertos
        {
            get { lock (dialogos) return dialogos.ToList(); }
        }

        public Dialogo DialogoNoTopo
        {
            get { lock (dialogos) return dialogos.LastOrDefault(); }
        }

        /// <summary>Waits (off the loop thread) up to <paramref name="maximo"/> for a dialog to be open; returns the one on top or null.</summary>
        public Dialogo AguardarDialogo(TimeSpan maximo)
        {
            var fim = DateTime.UtcNow + maximo;
            while (DialogoNoTopo == null && DateTime.UtcNow < fim)
                Thread.Sleep(20);
            return DialogoNoTopo;
        }

        /// <summary>Closes the dialog on top with the given answer (on the loop thread, like a tap).</summary>
        public void Responder(Dialogo dialogo, Action<Dialogo> resposta)
        {
            Laco.Invocar(() =>
            {
                lock (dialogos)
                    dialogos.Remove(dialogo);
                resposta(dialogo);
            });
        }

        #endregion

        #region Pages as a renderer would see them

        /// <summary>The pages currently shown, from the window's root down to the page on top.</summary>
        public static List<Page> PaginasMostradas()
        {
            var lista = new List<Page>();
            var app = Application.Current;
            if (app?.MainPage == null)
                return lista;

            var raiz = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            var pagina = raiz;
            while (pagina != null)
            {
                lista.Add(pagina);
                switch (pagina)
                {
                    case NavigationPage nav: pagina = nav.CurrentPage; break;
                    case FlyoutPage flyout: pagina = flyout.IsPresented ? flyout.Flyout : flyout.Detail; break;
                    case TabbedPage tab: pagina = tab.CurrentPage; break;
                    case CarouselPage car: pagina = car.CurrentPage; break;
                    default: pagina = null; break;
                }
            }
            return lista;
        }

        /// <summary>The page the user sees on top.</summary>
        public static Page PaginaNoTopo() => PaginasMostradas().LastOrDefault();

        static IEnumerable<Page> TodasPaginas(Page pagina)
        {
            if (pagina == null)
                yield break;
            yield return pagina;
            IEnumerable<Page> filhas;
            switch (pagina)
            {
                case NavigationPage nav: filhas = nav.Navigation.NavigationStack; break;
                case FlyoutPage flyout: filhas = new[] { flyout.Flyout, flyout.Detail }; break;
                case TabbedPage tab: filhas = tab.Children; break;
                case CarouselPage car: filhas = car.Children; break;
                default: filhas = Enumerable.Empty<Page>(); break;
            }
            foreach (var filha in filhas.Where(f => f != null && f != pagina))
                foreach (var p in TodasPaginas(filha))
                    yield return p;
        }

        /// <summary>
        /// Runs after each piece of work on the loop: every page in the window (main page and modal
        /// stack) gets "renderer" state (platform-enabled), and pages that come to or leave the top
        /// get Appearing/Disappearing, as the phone platform does.
        /// </summary>
        void AtualizarPaginas()
        {
            var app = Application.Current;
            if (app?.MainPage == null)
                return;

            foreach (var raiz in new[] { app.MainPage }.Concat(app.MainPage.Navigation.ModalStack))
                foreach (var pagina in TodasPaginas(raiz))
                {
                    if (!(bool)propIsPlatformEnabled.GetValue(pagina))
                        propIsPlatformEnabled.SetValue(pagina, true);
                    // On a phone the flyout menu slides over the detail and can be closed (back button).
                    if (pagina is IFlyoutPageController flyout && !flyout.CanChangeIsPresented)
                        flyout.CanChangeIsPresented = true;
                    if (pagina is NavigationPage nav && navegacoes.Add(nav))
                        ((INavigationPageController)nav).PopRequested += PopComAnimacao;
                }

            var mostradas = PaginasMostradas();
            if (mostradas.SequenceEqual(paginasVisiveis))
                return;

            var anteriores = paginasVisiveis;
            paginasVisiveis = mostradas;
            foreach (var pagina in anteriores.Where(p => !mostradas.Contains(p)).Reverse())
                pagina.SendDisappearing();
            foreach (var pagina in mostradas.Where(p => !anteriores.Contains(p)))
                pagina.SendAppearing();

            PaginaMudou?.Invoke(mostradas.Last());
        }

        readonly HashSet<NavigationPage> navegacoes = new HashSet<NavigationPage>();

        /// <summary>
        /// The phone's renderer takes the page off the stack only after its pop animation: a pop
        /// asked for in the meantime (e.g. by the page being popped) waits for it and pops the next page.
        /// </summary>
        void PopComAnimacao(object sender, NavigationRequestedEventArgs e)
        {
            var animacao = new TaskCompletionSource<bool>();
            Laco.Postar(() => animacao.SetResult(true));
            e.Task = animacao.Task;
        }

        #endregion

        #region IPlatformServices

        public bool IsInvokeRequired => !Laco.NaThreadPrincipal;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Laco.Postar(action);

        public Ticker CreateTicker() => new TickerHost(Laco);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var resposta = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            resposta.EnsureSuccessStatusCode();
            return await resposta.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new ArmazemArquivos(Path.Combine(Path.GetTempPath(), "CalleRo.Host.cache"));

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open uri] {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Laco.Postar(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        #endregion
    }

    /// <summary>Stand-in for the phone's per-app file store (Forms keeps downloaded images there): a folder on this machine.</summary>
    sealed class ArmazemArquivos : IIsolatedStorageFile
    {
        readonly string raiz;

        public ArmazemArquivos(string raiz) { this.raiz = raiz; Directory.CreateDirectory(raiz); }

        string Caminho(string caminho) => Path.Combine(raiz, caminho);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Caminho(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Caminho(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Caminho(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult((DateTimeOffset)File.GetLastWriteTimeUtc(Caminho(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Caminho(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Caminho(path), mode, access, share));
    }

    /// <summary>Stand-in for the phone's screen metrics (a 360x640 phone at scale 1).</summary>
    sealed class InfoDispositivo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(360, 640);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 1;
    }

    /// <summary>Stand-in for the platform's system resources (no system styles on a text screen).</summary>
    public sealed class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Stand-in for the platform's animation ticker: signals every 16 ms on the main loop.</summary>
    sealed class TickerHost : Ticker
    {
        readonly LacoPrincipal laco;
        Timer timer;

        public TickerHost(LacoPrincipal laco) { this.laco = laco; }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => laco.PostarQuadro(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>An open alert (DisplayAlert) or action sheet (DisplayActionSheet).</summary>
    public sealed class Dialogo
    {
        public AlertArguments Alerta { get; }
        public ActionSheetArguments Folha { get; }

        public Dialogo(AlertArguments alerta) { Alerta = alerta; }
        public Dialogo(ActionSheetArguments folha) { Folha = folha; }

        public string Titulo => Alerta?.Title ?? Folha.Title;

        /// <summary>The action sheet's choices, in the order the screen numbers them.</summary>
        public List<string> Opcoes =>
            Folha == null ? new List<string>()
            : (Folha.Destruction != null ? new[] { Folha.Destruction } : new string[0]).Concat(Folha.Buttons ?? new string[0]).ToList();

        public override string ToString()
        {
            var texto = new StringBuilder();
            if (Alerta != null)
            {
                texto.Append($"ALERT \"{Alerta.Title}\": {Alerta.Message}");
                if (Alerta.Accept != null)
                    texto.Append($"  [ok: {Alerta.Accept}]");
                if (Alerta.Cancel != null)
                    texto.Append(Alerta.Accept == null ? $"  [ok: {Alerta.Cancel}]" : $"  [cancel: {Alerta.Cancel}]");
            }
            else
            {
                texto.Append($"ACTION SHEET \"{Folha.Title}\":");
                var opcoes = Opcoes;
                for (int i = 0; i < opcoes.Count; i++)
                    texto.Append($"  [choose {i}: {opcoes[i]}]");
                if (Folha.Cancel != null)
                    texto.Append($"  [cancel: {Folha.Cancel}]");
            }
            return texto.ToString();
        }
    }
}
