using System.Collections.Generic;
using System.Linq;

namespace CalleRo.Domain.Entidades.Auth
{
    /// <summary>
    /// Classe DownloadAzure para deserializar os usuários
    /// retornados pela api /groups/{id}/members@expand=manager
    /// </summary>
    public class DownloadAzure
    {
        /// <summary>
        /// Gets or sets the value from DownloadAzure. Where AzureData will be used in LoginAzurePage
        /// </summary>
        /// <value>The value.</value>
        public List<AzureData> value { get; set; }
    }
}
