// Stand-in for the sign-in service (Azure AD through ADAL), which is not rebuilt here: it signs in
// the identity given by settings and hands back a real ADAL AuthenticationResult for it.
// Settings: CALLERO_AZURE_EMAIL (required; the user name), CALLERO_AZURE_NOME, CALLERO_AZURE_SOBRENOME,
// CALLERO_AZURE_TOKEN (the access token; a new random one when unset).
using System;
using System.Reflection;
using System.Threading.Tasks;
using CalleRo.Domain.Entidades.Auth;
using CalleRo.PCL.Dependency;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace CalleRo.Host.Dependencias
{
    public class Authenticator : IAuthenticator
    {
        const BindingFlags Internos = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public Task<AuthenticationResult> Authenticate(OAuthSettingsClient OAuthSettings)
        {
            if (OAuthSettings == null)
                throw new ArgumentNullException(nameof(OAuthSettings));

            var email = Environment.GetEnvironmentVariable("CALLERO_AZURE_EMAIL");
            if (string.IsNullOrEmpty(email))
                throw new AdalException("authentication_canceled", "no identity is set for sign-in (CALLERO_AZURE_EMAIL)");

            var token = Environment.GetEnvironmentVariable("CALLERO_AZURE_TOKEN");
            if (string.IsNullOrEmpty(token))
                token = Guid.NewGuid().ToString("N");

            return Task.FromResult(CriarResultado(token, email,
                Environment.GetEnvironmentVariable("CALLERO_AZURE_NOME"),
                Environment.GetEnvironmentVariable("CALLERO_AZURE_SOBRENOME")));
        }

        /// <summary>ADAL's result has no public constructor: build it as ADAL does, from its internal result type.</summary>
        static AuthenticationResult CriarResultado(string token, string email, string nome, string sobrenome)
        {
            var adal = typeof(AuthenticationResult).Assembly;
            var tipoResultado = adal.GetType("Microsoft.Identity.Core.Cache.AdalResult", true);
            var resultadoInterno = Activator.CreateInstance(tipoResultado, Internos, null,
                new object[] { "Bearer", token, DateTimeOffset.Now.AddHours(1) }, null);

            var resultado = (AuthenticationResult)Activator.CreateInstance(typeof(AuthenticationResult), Internos, null,
                new[] { resultadoInterno }, null);

            var usuario = new UserInfo();
            typeof(UserInfo).GetProperty(nameof(UserInfo.DisplayableId)).SetValue(usuario, email);
            typeof(UserInfo).GetProperty(nameof(UserInfo.GivenName)).SetValue(usuario, nome);
            typeof(UserInfo).GetProperty(nameof(UserInfo.FamilyName)).SetValue(usuario, sobrenome);
            typeof(AuthenticationResult).GetProperty(nameof(AuthenticationResult.UserInfo)).SetValue(resultado, usuario);
            return resultado;
        }
    }
}
