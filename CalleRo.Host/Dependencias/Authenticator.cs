// Stand-in for the sign-in service (Azure AD through ADAL), which is not rebuilt here: it signs in
// the identity given by settings and hands back a real ADAL AuthenticationResult for it.
// Settings: CALLERO_AZURE_EMAIL (required; the user name), CALLERO_AZURE_NOME, CALLERO_AZURE_SOBRENOME,
// CALLERO_AZURE_TOKEN (the access token; a new random one when unset).
// It also stands in for Microsoft Graph's "me" and "me/memberOf", answering for the identities it
// signed in (CALLERO_AZURE_CARGO: job title; CALLERO_AZURE_GRUPOS: comma-separated group names) at
// CALLERO_GRAPH_URL, or, when that is unset, on a free loopback port it then names in CALLERO_GRAPH_URL.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CalleRo.Domain.Entidades.Auth;
using CalleRo.PCL.Dependency;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;

namespace CalleRo.Host.Dependencias
{
    public class Authenticator : IAuthenticator
    {
        /// <summary>
        /// These flags include non-public instance constructors, so Activator.CreateInstance can
        /// reach ADAL constructors that are not public.
        /// </summary>
        const BindingFlags Internos = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public Task<AuthenticationResult> Authenticate(OAuthSettingsClient OAuthSettings)
        {
            if (OAuthSettings == null)
                throw new ArgumentNullException(nameof(OAuthSettings));

            var email = Environment.GetEnvironmentVariable("CALLERO_AZURE_EMAIL");
            // With no email set, it throws before anything is stored or the listener is started.
            if (string.IsNullOrEmpty(email))
                throw new AdalException("authentication_canceled", "no identity is set for sign-in (CALLERO_AZURE_EMAIL)");

            var token = Environment.GetEnvironmentVariable("CALLERO_AZURE_TOKEN");
            // A new random token on each call means each sign-in adds another entry; nothing here
            // removes the earlier ones, so their tokens keep answering.
            if (string.IsNullOrEmpty(token))
                token = Guid.NewGuid().ToString("N");

            var nome = Environment.GetEnvironmentVariable("CALLERO_AZURE_NOME");
            var sobrenome = Environment.GetEnvironmentVariable("CALLERO_AZURE_SOBRENOME");
            // RemoveEmptyEntries drops empty pieces and the names are trimmed below, so "a, b,,c"
            // gives the groups "a", "b" and "c".
            var grupos = (Environment.GetEnvironmentVariable("CALLERO_AZURE_GRUPOS") ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The indexer replaces any identity already stored under the same token.
            Identidades[token] = new Identidade
            {
                Usuario = new AzureData
                {
                    id = email, userPrincipalName = email, mail = email,
                    displayName = (nome + " " + sobrenome).Trim(),
                    jobTitle = Environment.GetEnvironmentVariable("CALLERO_AZURE_CARGO"),
                },
                Grupos = new DownloadAzure { value = grupos.Select(g => new AzureData { displayName = g.Trim() }).ToList() },
            };
            // This comes after the identity is stored, so the first Graph request with this token
            // finds it.
            IniciarGraph();

            return Task.FromResult(CriarResultado(token, email, nome, sobrenome));
        }

        class Identidade
        {
            public AzureData Usuario;
            public DownloadAzure Grupos;
        }

        /// <summary>
        /// Static so every Authenticator and the single listener loop share it; concurrent because
        /// the loop reads it on another thread while Authenticate writes.
        /// </summary>
        static readonly ConcurrentDictionary<string, Identidade> Identidades = new ConcurrentDictionary<string, Identidade>();
        static HttpListener graph;

        /// <summary>Starts the Graph stand-in once per process.</summary>
        static void IniciarGraph()
        {
            lock (Identidades)
            {
                // The listener field doubles as the started flag; the lock makes concurrent first
                // calls start only one listener.
                if (graph != null)
                    return;
                var url = Environment.GetEnvironmentVariable("CALLERO_GRAPH_URL");
                if (string.IsNullOrEmpty(url))
                {
                    var sonda = new TcpListener(IPAddress.Loopback, 0);
                    sonda.Start();
                    url = $"http://127.0.0.1:{((IPEndPoint)sonda.LocalEndpoint).Port}/v1.0/";
                    sonda.Stop();
                    Environment.SetEnvironmentVariable("CALLERO_GRAPH_URL", url);
                }
                graph = new HttpListener();
                // HttpListener prefixes must end with "/", hence the trim and append.
                graph.Prefixes.Add(url.TrimEnd('/') + "/");
                graph.Start();
                // The loop runs in the background and is not awaited, so Authenticate returns at
                // once.
                Task.Run(() => AtenderGraph(url.TrimEnd('/') + "/"));
            }
        }

        static async Task AtenderGraph(string baseUrl)
        {
            var caminhoBase = new Uri(baseUrl).AbsolutePath;
            while (true)
            {
                // Requests are handled one at a time; the next is accepted only after this
                // response is closed.
                var contexto = await graph.GetContextAsync();
                var cabecalho = contexto.Request.Headers["Authorization"] ?? "";
                // With base "/v1.0/", a request for "/v1.0/me/memberOf/" gives "me/memberOf".
                var caminho = contexto.Request.Url.AbsolutePath.Substring(caminhoBase.Length).TrimEnd('/');
                object resposta = null;
                // Substring(7) removes "Bearer "; a missing or unknown token gives 401 with no
                // body.
                if (!cabecalho.StartsWith("Bearer ") || !Identidades.TryGetValue(cabecalho.Substring(7), out var identidade))
                    contexto.Response.StatusCode = 401;
                else if (caminho == "me")
                    resposta = identidade.Usuario;
                else if (caminho == "me/memberOf")
                    resposta = identidade.Grupos;
                else
                    contexto.Response.StatusCode = 404;
                if (resposta != null)
                {
                    var corpo = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(resposta));
                    contexto.Response.ContentType = "application/json";
                    await contexto.Response.OutputStream.WriteAsync(corpo, 0, corpo.Length);
                }
                // Close sends the response; answers with a body keep the default status 200.
                contexto.Response.Close();
            }
        }

        /// <summary>ADAL's result has no public constructor: build it as ADAL does, from its internal result type.</summary>
        static AuthenticationResult CriarResultado(string token, string email, string nome, string sobrenome)
        {
            var adal = typeof(AuthenticationResult).Assembly;
            // The true argument makes a missing internal type throw here instead of returning
            // null.
            var tipoResultado = adal.GetType("Microsoft.Identity.Core.Cache.AdalResult", true);
            // The arguments are the token type "Bearer", the token and an expiry one hour from
            // now.
            var resultadoInterno = Activator.CreateInstance(tipoResultado, Internos, null,
                new object[] { "Bearer", token, DateTimeOffset.Now.AddHours(1) }, null);

            var resultado = (AuthenticationResult)Activator.CreateInstance(typeof(AuthenticationResult), Internos, null,
                new[] { resultadoInterno }, null);

            var usuario = new UserInfo();
            // DisplayableId gets the same email Graph's "me" reports, so both name the same user.
            typeof(UserInfo).GetProperty(nameof(UserInfo.DisplayableId)).SetValue(usuario, email);
            typeof(UserInfo).GetProperty(nameof(UserInfo.GivenName)).SetValue(usuario, nome);
            typeof(UserInfo).GetProperty(nameof(UserInfo.FamilyName)).SetValue(usuario, sobrenome);
            typeof(AuthenticationResult).GetProperty(nameof(AuthenticationResult.UserInfo)).SetValue(resultado, usuario);
            return resultado;
        }
    }
}
