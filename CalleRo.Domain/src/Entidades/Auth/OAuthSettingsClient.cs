/*
 * Carries the OAuth sign-in settings of one client (client ID, redirect URI, authority, resource)
 * together with its display name and logo.
 */
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Auth
{
    public class OAuthSettingsClient
    {
        public string Nome { get; set; }
        public string Logo { get; set; }
        public string ClientID { get; set; }
        public string RedirectUri { get; set; }
        public string Authority { get; set; }
        public string Resource { get; set; }
        public string Cliente { get; set; }
        public string Chave { get; set; }
        public string Detalhes { get; set; }
    }

    /// <summary>
    /// Groups a list of those clients under one shared Resource value.
    /// </summary>
    public class ClienteDownload
    {
        public string Resource { get; set; }
        public List<OAuthSettingsClient> Clientes { get; set; }
    }
}
