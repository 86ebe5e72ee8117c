using CalleRo.Domain.Entidades.Auth;
using CalleRo.Domain.Entidades.Sincronismo.Auth;
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CalleRo.PCL.Dados
{
    /// <summary>
    /// Login Azure: dados do usuário e grupos no Microsoft Graph e o cadastro do usuário Azure no servidor.
    /// As chamadas bloqueantes rodam em Task.Run, pois os chamadores fazem await na thread da tela.
    /// </summary>
    public static class AuthService
    {
        /// <summary>
        /// Endereço base do Microsoft Graph; a variável de ambiente CALLERO_GRAPH_URL aponta para outro serviço.
        /// </summary>
        private static string URLGraph
        {
            get
            {
                var URL = Environment.GetEnvironmentVariable("CALLERO_GRAPH_URL");
                return (string.IsNullOrEmpty(URL) ? "https://graph.microsoft.com/v1.0/" : URL).TrimEnd('/') + "/";
            }
        }

        /// <summary>GET {Graph}me com o token do Azure.</summary>
        public static Task<AzureData> GetUsuario(string AccessToken)
        {
            var URL = URLGraph + "me";
            return Task.Run(() => ServicoHttp.Get<AzureData>(URL, new AuthenticationHeaderValue("Bearer", AccessToken), "GetUsuario", "AuthService"));
        }

        /// <summary>GET {Graph}me/memberOf com o token do Azure.</summary>
        public static Task<DownloadAzure> GetGrupos(string AccessToken)
        {
            var URL = URLGraph + "me/memberOf";
            return Task.Run(() => ServicoHttp.Get<DownloadAzure>(URL, new AuthenticationHeaderValue("Bearer", AccessToken), "GetGrupos", "AuthService"));
        }

        /// <summary>POST URLLogin + "Login/Azure" com os dados do usuário Azure, sem token (antes do login).</summary>
        public static Task<RetornoUsuarioAD> ProcessarUsuarioAzure(string URLLogin, LoginAzureParameter AzureData)
        {
            return Task.Run(() => ServicoHttp.Post<RetornoUsuarioAD>(URLLogin + "Login/Azure", null, AzureData, "ProcessarUsuarioAzure", "AuthService"));
        }

        /// <summary>GET da lista de clientes Azure (azure.json), sem token.</summary>
        public static Task<ClienteDownload> GetClientesLoginAzure(string URL)
        {
            return Task.Run(() => ServicoHttp.Get<ClienteDownload>(URL, null, "GetClientesLoginAzure", "AuthService"));
        }
    }
}
