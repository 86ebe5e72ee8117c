namespace CalleRo.Domain.Entidades.Auth
{
    /// <summary>
    /// Classe AzureData para mapear o objeto value retornado
    /// pela api /v1.0/me do Azure Graph
    /// </summary>
    /// <remarks>Essa classe deve ser utilizada no ControlePermissoes</remarks>
    public class AzureData
    {
        /// <summary>
        /// ID de um usuário Azure 
        /// </summary>
        /// <value>The id.</value>
        public string id { get; set; }

        /// <summary>
        /// Nome a ser utilizado, pode ser PackageId Account ou MobileNick
        /// </summary>
        /// <value>The displayname.</value>
        public string displayName { get; set; }

        /// <summary>
        /// Gets or sets the department.
        /// </summary>
        /// <value>The department.</value>
        public string department { get; set; }
        /// <summary>
        /// E-mail de um usuário Azure, PackageId Account na utilização no ControlePermissoes
        /// </summary>
        /// <value>The user principal name.</value>
        public string userPrincipalName { get; set; }
        /// <summary>
        /// Cargo
        /// </summary>
        /// <value>The job title.</value>
        public string jobTitle { get; set; }
        /// <summary>
        /// Email
        /// </summary>
        /// <value>The mail.</value>
        public string mail { get; set; }
        /// <summary>
        /// Localização
        /// </summary>
        /// <value>The officelocation.</value>
        public string officeLocation { get; set; }
        /// <summary>
        /// Gets or sets the mailnickname.
        /// </summary>
        /// <value>The mailnickname.</value>
        public string mailNickname { get; set; }
    }
}
