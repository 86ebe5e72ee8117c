namespace CalleRo.Domain.Entidades.Auth
{
    /// <summary>
    /// Classe LoginAzureParameter que recebe os parametros do
    /// redirect do login Azure
    /// </summary>
    public class LoginAzureParameter
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; set; }
        /// <summary>
        /// Gets or sets the displayname ou Nome.
        /// </summary>
        /// <value>The displayname.</value>
        public string Nome { get; set; }
        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }
        /// <summary>
        /// Gets or sets the jobtitle da AzureData.
        /// </summary>
        /// <value>The jobtitle.</value>
        public string PerfilAcesso { get; set; }
        /// <summary>
        /// Chave que é usada no login nativo para acessar
        /// a API de sincronismo
        /// </summary>
        public string Chave { get; set; }
        /// <summary>
        /// Nome do Cliente na base de dados
        /// </summary>
        public string Cliente { get; set; }
        /// <summary>
        /// Detalhes is kept as an unparsed string, like the Detalhes fields on OAuthSettingsClient
        /// and SyncUpload. Chave and Cliente share their names with OAuthSettingsClient.
        /// </summary>
        public string Detalhes { get; set; }
    }
}
