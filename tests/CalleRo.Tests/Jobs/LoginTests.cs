/*
 * Drives the login page end to end: the home page of each module, failure messages, the local
 * limit on failed tries, no network, restored and expired sessions, switching users, and logging
 * out. The constructor and Dispose both clear the stored try counter, so every test starts with no
 * failed tries. Dispose also wipes the device after a test has left another module's user stored;
 * otherwise it deletes the characterisation named by marca. Most tests call TentarLogin, which
 * resets to a fresh login page, types and taps. They then call FecharAlerta to read and dismiss
 * the alert. The server is the shared stub, a Servidor started for the test, or an HttpListener
 * that refuses every sign-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Enums;
using CalleRo.NavigationMasterDetail;
using CalleRo.PCL;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.LOTOQuerys;
using CalleRo.PCL.Dependency;
using CalleRo.PCL.Langs;
using CalleRo.PCL.Pages;
using CalleRo.Tests.Suporte;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// MobileID of the characterisation a switch test inserted; Dispose deletes the row by this
        /// value when the device is not wiped.
        /// </summary>
        string marca;

        /// <summary>
        /// xUnit creates a new instance for each test, so the counter is cleared before every test.
        /// </summary>
        public LoginTests() => LimparTentativas();

        [Theory]
        [InlineData("rlapa", "rlapa123", typeof(InicioPage))]
        [InlineData("wcm", "wcm123", typeof(InicioPageWCM))]
        public void J01_SignInOpensTheHomeOfTheUsersModule(string usuario, string senha, Type inicio)
        {
            AppTeste.Logar(usuario, senha);

            // Which home page opens depends on the user's module.
            Assert.IsType(inicio, AppTeste.Topo());
        }

        [Theory]
        [InlineData("rlapa", "errada", "LOGIN_CREDENCIAISINVALIDAS")]
        [InlineData(" ", "rlapa123", "LOGIN_USERNAMEVAZIO")]
        public void J01_AFailedSignInShowsTheReasonAndStaysOnTheLoginPage(string usuario, string senha, string chave)
        {
            // Its own server: wrong passwords count towards the server's block of that user.
            using (var servidor = new Servidor())
            {
                // Passing the server makes the login page talk to this process instead of the
                // shared one.
                TentarLogin(usuario, senha, servidor);

                // The alert text must equal the localized resource for the expected key.
                Assert.Equal(LangHelperPCL.GetText(chave), FecharAlerta());
                AppTeste.Ate<LoginPage>();
                Assert.IsType<LoginPage>(AppTeste.Topo());
            }
        }

        [Theory]
        [InlineData("#CHAVE_QUE_NAO_EXISTE")]
        [InlineData("Servidor fora do ar")]
        public void J01_AServerMessageThatIsNoResourceKeyIsShownAsItCame(string mensagem)
        {
            using (var servidor = new ServidorQueRecusa(mensagem))
            {
                // urlLogin overrides App.URLLogin after the page is built, so the request goes to
                // the refusing listener.
                TentarLogin("rlapa", "rlapa123", null, servidor.URLLogin);

                // A message that is not a resource key reaches the alert unchanged, whether or not
                // it starts with '#'.
                Assert.Equal(mensagem, FecharAlerta());
            }
        }

        [Fact]
        public void J01_TheFourthFailedTryWithinTheWindowIsRefusedBeforeTheServer()
        {
            // Three tries with an empty user name, each refused with the empty-user message, fill
            // the counter.
            for (int i = 0; i < 3; i++)
            {
                TentarLogin("", "x");
                Assert.Equal(LangHelperPCL.GetText("LOGIN_USERNAMEVAZIO"), FecharAlerta());
            }

            // These credentials are valid, yet the counter already holds three failures inside the
            // window, so the page refuses before any request.
            TentarLogin("rlapa", "rlapa123");

            Assert.Equal(LangHelperPCL.GetText("LOGIN_TENTATIVASEXCEDIDAS"), FecharAlerta());
            AppTeste.Ate<LoginPage>();
            Assert.IsType<LoginPage>(AppTeste.Topo());
        }

        [Fact]
        public void J01_WithoutNetworkTheSignInAsksForInternet()
        {
            var conectividade = CrossConnectivity.Current;
            // Replaces the plugin's static instance; the finally block restores it so later tests
            // have a network again.
            CrossConnectivity.Current = new SemRede();
            try
            {
                TentarLogin("rlapa", "rlapa123");

                Assert.Equal(LangHelperPCL.GetText("MsgAcessoInternetLogin"), FecharAlerta());
            }
            finally
            {
                CrossConnectivity.Current = conectividade;
            }
        }

        [Theory]
        [InlineData(null, 0, true)]
        [InlineData(-1, 2, true)]
        [InlineData(-1, 3, false)]
        [InlineData(-4, 3, false)]
        [InlineData(-6, 3, true)]
        public void ValidarClick_BlocksAfterThreeFailuresForFiveMinutes(int? minutosAtras, int tentativas, bool valido)
        {
            var pagina = PaginaDeLogin();
            // Builds the stored value as "time;count", with the time minutosAtras minutes ago;
            // null means nothing is stored. From the rows: 2 tries one minute ago is allowed; 3
            // tries one or four minutes ago is blocked; 3 tries six minutes ago is allowed again.
            object disco = minutosAtras == null ? null : DateTime.Now.AddMinutes(minutosAtras.Value) + ";" + tentativas;

            // ValidarClick is given the prepared value directly, on the UI loop, instead of
            // reading it from storage.
            Assert.Equal(valido, AppTeste.Plataforma.Laco.Invocar(() => pagina.ValidarClick(disco)));
        }

        [Fact]
        public void J03_ASavedSessionOpensTheHomeWithTheStoredUserServerAndToken()
        {
            AppTeste.Logar("rlapa", "rlapa123");
            // Clears the app's statics as a new process would, while the stored session stays on
            // the device.
            ReiniciarProcesso();

            // Starting without signing in must restore the user, server URL, token and language
            // from storage.
            AppTeste.Iniciar();

            AppTeste.Ate<InicioPage>();
            Assert.IsType<InicioPage>(AppTeste.Topo());
            Assert.Equal("rlapa", App.UsuarioLogado.UserName);
            Assert.Equal(Servidor.Compartilhado.URLLogin, App.URLServidor);
            Assert.Equal("rlapa;rlapa123", App.TokenAutenticacao);
            Assert.Equal("ptBR", LanguageHelper.Lang);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J03_AnExpiredTimeLimitedLoginGoesBackToTheLoginPage(bool aoRetomar)
        {
            // Uses a private server whose seed makes the temporary user's login expire about four
            // seconds after start.
            using (var servidor = ServidorQueExpira())
            {
                AppTeste.Logar("temporario", "temp123", servidor);
                AppTeste.Ate<InicioPage>();
                Assert.IsType<InicioPage>(AppTeste.Topo());
                var expiracao = App.UsuarioLogado.Expiracao;
                // Waits on the device clock until the expiry stored with the user has passed.
                while (DateTime.Now < expiracao)
                    Thread.Sleep(50);

                if (aoRetomar)
                {
                    // With aoRetomar set, a sleep and resume of the running app must detect the
                    // expiry; otherwise a cold start with the stored session must detect it.
                    AppTeste.Plataforma.Laco.Invocar(() => { Application.Current.SendSleep(); Application.Current.SendResume(); });
                }
                else
                {
                    ReiniciarProcesso();
                    AppTeste.Iniciar(servidor);
                }

                Assert.Equal(LangHelperPCL.GetText("txtSessaoExpirada"), FecharAlerta());
                AppTeste.Ate<LoginPage>();
                Assert.IsType<LoginPage>(AppTeste.Topo());
                // Expiry also removes the stored user, so the next start shows the login page.
                Assert.Null(DependencyService.Get<IDisco>().RetornaDisco("usuarioLogado"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J04_AnotherUserIsAskedBeforeTheDeviceIsWiped(bool aceitar)
        {
            // The previous user's characterisation has a nonzero OID, so switching is allowed but
            // must be confirmed.
            GuardarCaracterizacaoDoUsuarioAnterior(false);

            TentarLogin("wcm", "wcm123");
            var pergunta = AppTeste.Dialogo().Alerta;
            // The '@' in the resource is replaced by the previous user name in quotes.
            Assert.Equal(LangHelperPCL.GetText("LOGIN_TROCA_USUARIO").Replace("@", "\"rlapa\""), pergunta.Message);
            if (aceitar)
                AppTeste.Tela.Ok();
            else
                AppTeste.Tela.Cancelar();
            AppTeste.Aguardar();

            if (aceitar)
            {
                AppTeste.Ate<InicioPageWCM>();
                Assert.IsType<InicioPageWCM>(AppTeste.Topo());
            }
            else
                Assert.IsType<LoginPage>(AppTeste.Topo());
            // Accepting wipes the previous user's data, so the row is gone; cancelling keeps it.
            Assert.Equal(aceitar, AppTeste.Plataforma.Laco.Invocar(() => TarefaCaracterizacaoRepository.GetByMobileId(marca) == null));
        }

        [Theory]
        [InlineData("rlapa", "wcm", "wcm123")]
        [InlineData("lotobowtie", "rlapa", "rlapa123")]
        public void J04_AnotherUserIsRefusedWhileThePreviousUsersDataIsUnsent(string anterior, string usuario, string senha)
        {
            // Two kinds of unsent data block a switch: an unsent LOTO map, or a characterisation
            // flagged as new.
            if (anterior == "lotobowtie")
                GuardarMapaLotoNaoEnviado();
            else
                GuardarCaracterizacaoDoUsuarioAnterior(true);

            TentarLogin(usuario, senha);

            Assert.Equal(LangHelperPCL.GetText("LOGIN_DADOS_PENDENTES").Replace("@", $"\"{anterior}\""), FecharAlerta());
            AppTeste.Ate<LoginPage>();
            Assert.IsType<LoginPage>(AppTeste.Topo());
            // The refused user name is also cleared from the field.
            Assert.Equal("", ((Entry)AppTeste.Tela.Achar("txtLoginUsername")).Text);
        }

        [Theory]
        [InlineData(true, "LOGIN_DADOS_PENDENTES")]
        [InlineData(false, "LOGIN_TROCA_USUARIO")]
        public void J04_AnAzureSignInOfAnotherUserIsCheckedAsATypedOne(bool naoEnviada, string chave)
        {
            GuardarCaracterizacaoDoUsuarioAnterior(naoEnviada);
            // A new e-mail on every run means the Azure user never matches the user stored before.
            Environment.SetEnvironmentVariable("CALLERO_AZURE_EMAIL", $"azure-{Guid.NewGuid():N}@demo.example");
            PaginaDeLogin();

            AzureLoginTests.TocarAzure();
            AppTeste.Tela.TocarLinha("LVItemSelected", 0);
            AppTeste.Aguardar();

            var alerta = AppTeste.Dialogo().Alerta;
            // The Azure path gets the same checks as a typed sign-in: pending data refuses the
            // switch, and sent data asks before switching.
            Assert.Equal(LangHelperPCL.GetText(chave).Replace("@", "\"rlapa\""), alerta.Message);
            AppTeste.Tela.Cancelar();
            AppTeste.Aguardar();
            // The alert is cancelled in both cases, so the characterisation must still be there.
            Assert.NotNull(AppTeste.Plataforma.Laco.Invocar(() => TarefaCaracterizacaoRepository.GetByMobileId(marca)));
        }

        [Fact]
        public void J05_LogOutClearsTheStoredUserAndShowsTheLoginPage()
        {
            AppTeste.Logar("rlapa", "rlapa123");

            // Opens the menu, taps the exit entry, then taps the confirming button.
            AppTeste.Tela.Tocar("btnMenu");
            AppTeste.Tela.Tocar("stkBtnSair");
            AppTeste.Tela.Tocar("btnLogin");
            AppTeste.Aguardar();

            AppTeste.Ate<LoginPage>();
            Assert.IsType<LoginPage>(AppTeste.Topo());
            Assert.Null(App.UsuarioLogado);
            Assert.Null(DependencyService.Get<IDisco>().RetornaDisco("usuarioLogado"));
            // A later start must find no session to restore.
            AppTeste.Iniciar();
            AppTeste.Ate<LoginPage>();
            Assert.IsType<LoginPage>(AppTeste.Topo());
        }

        /// <summary>The next test starts as a new process would: no failed tries, no expiry flag, no data left by a switch test.</summary>
        public void Dispose()
        {
            LimparTentativas();
            App.LoginExpirado = false;
            // If the last stored user belongs to the other modules, a switch test left that user's
            // data, so the whole device is wiped. The platform check skips this when no app was
            // started.
            if (AppTeste.Plataforma != null && new[] { "wcm", "lotobowtie" }.Contains(DependencyService.Get<ISalvaUsuario>().BuscarUltimoUsuario()))
                AppTeste.DispositivoNovo();
            else if (marca != null)
                AppTeste.Plataforma.Laco.Invocar(() => TarefaCaracterizacaoRepository.DeletarComMobile(new List<string> { marca }));
        }

        static void LimparTentativas() =>
            AppTeste.Plataforma?.Laco.Invocar(() => DependencyService.Get<IDisco>().SalvarDisco(null, "ValidarClick"));

        /// <summary>The login form of a fresh start with no stored session; types and taps sign in.</summary>
        static void TentarLogin(string usuario, string senha, Servidor servidor = null, string urlLogin = null)
        {
            // PaginaDeLogin logs out and restarts the app, so every try starts with no stored
            // session.
            PaginaDeLogin(servidor);
            if (urlLogin != null)
                App.URLLogin = urlLogin;
            AppTeste.Tela.Digitar("txtLoginUsername", usuario);
            AppTeste.Tela.Digitar("txtLoginPassword", senha);
            AppTeste.Tela.Tocar("btnBasicLogin");
            AppTeste.Aguardar();
        }

        static LoginPage PaginaDeLogin(Servidor servidor = null)
        {
            // The first call needs a running platform before Logout can be invoked on its loop.
            if (AppTeste.Plataforma == null)
                AppTeste.Iniciar(servidor);
            AppTeste.Plataforma.Laco.Invocar(() => DependencyService.Get<ISalvaUsuario>().Logout());
            AppTeste.Iniciar(servidor);
            return Assert.IsType<LoginPage>(AppTeste.Topo());
        }

        static string FecharAlerta()
        {
            // Reads the open alert's message, then taps OK so the next step finds no dialog left
            // open.
            var mensagem = AppTeste.Dialogo().Alerta.Message;
            AppTeste.Tela.Ok();
            AppTeste.Aguardar();
            return mensagem;
        }

        /// <summary>What a new process starts with: the app's statics empty.</summary>
        static void ReiniciarProcesso()
        {
            App.UsuarioLogado = null;
            App.URLServidor = null;
            App.TokenAutenticacao = null;
            App.LoginExpirado = false;
        }

        /// <summary>rlapa signed in, with one characterisation (MobileID in marca) on the device.</summary>
        void GuardarCaracterizacaoDoUsuarioAnterior(bool naoEnviada)
        {
            AppTeste.Logar("rlapa", "rlapa123");
            // A new Guid serves as both the description and the MobileID, so assertions and
            // Dispose find only this row.
            marca = Guid.NewGuid().ToString();
            AppTeste.Plataforma.Laco.Invocar(() => TarefaCaracterizacaoRepository.Insert(new TarefaCaracterizacao
            {
                OID = naoEnviada ? 0 : 999999,
                Descricao_ptBR = marca,
                NovoRegistro = naoEnviada,
                MobileID = marca,
                SYNC_DATE = DateTime.UtcNow,
            }));
        }

        /// <summary>lotobowtie signed in, with a LOTO map of Prensa 02 saved on the device and not sent yet.</summary>
        static void GuardarMapaLotoNaoEnviado()
        {
            AppTeste.Logar("lotobowtie", "loto123");
            // The sign-in's sync would send the map at once.
            for (int i = 0; i < 200 && AppTeste.Plataforma.Laco.Invocar(() => App.Sincronizando); i++)
                AppTeste.Aguardar();
            // Machine 802 with status NovoOuAtualizado is stored as a pending map.
            AppTeste.Plataforma.Laco.Invocar(() => LOTORepository.InserirOuAtualizar(new LOTO
            {
                Maquina = 802,
                Status = StatusLOTO.EmAberto,
                StatusRegistro = StatusRegistro.NovoOuAtualizado,
            }));
        }

        /// <summary>stubs/Server with a seed in which temporario's login expires about four seconds after the start.</summary>
        static Servidor ServidorQueExpira()
        {
            // Each call gets its own temp file, so runs never share a modified seed.
            var semente = Path.Combine(Path.GetTempPath(), "callero-expira-" + Guid.NewGuid().ToString("N") + ".json");
            var texto = File.ReadAllText(Path.Combine(Servidor.Raiz(), "stubs", "Server", "seed.json"));
            // Replaces the 60-minute expiry with 0.07 minutes, about 4.2 seconds; if the exact
            // text is absent, the seed is left as it is.
            File.WriteAllText(semente, texto.Replace("\"ExpiraEmMinutos\": 60", "\"ExpiraEmMinutos\": 0.07"));
            return new Servidor($"--Seed \"{semente}\"");
        }

        /// <summary>A login address that refuses every sign-in with the given message.</summary>
        sealed class ServidorQueRecusa : IDisposable
        {
            readonly HttpListener ouvinte = new HttpListener();

            public string URLLogin { get; }

            public ServidorQueRecusa(string mensagem)
            {
                // Binding to port 0 lets the OS choose a free port; the port is read, the socket
                // closed, and the URL handed to the HttpListener.
                var livre = new TcpListener(IPAddress.Loopback, 0);
                livre.Start();
                URLLogin = $"http://127.0.0.1:{((IPEndPoint)livre.LocalEndpoint).Port}/";
                livre.Stop();
                ouvinte.Prefixes.Add(URLLogin);
                ouvinte.Start();
                var corpo = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Login { Status = "ERRO", Mensagem = mensagem }));
                // Answers a single request with a Login whose status is ERRO and whose text is the
                // given message, then the task ends.
                Task.Run(async () =>
                {
                    var contexto = await ouvinte.GetContextAsync();
                    contexto.Response.ContentType = "application/json";
                    await contexto.Response.OutputStream.WriteAsync(corpo, 0, corpo.Length);
                    contexto.Response.Close();
                });
            }

            public void Dispose() => ouvinte.Close();
        }

        /// <summary>A device with no network connection.</summary>
        sealed class SemRede : IConnectivity
        {
            /// <summary>
            /// Reports no connection and no reachable host, and ignores ConnectivityChanged
            /// subscriptions.
            /// </summary>
            public bool IsConnected => false;

            public Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000) => Task.FromResult(false);

            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
        }
    }
}
