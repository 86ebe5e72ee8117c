using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Entidades.LOTOS;
using CalleRo.Domain.Entidades.Modalidades;
using CalleRo.Domain.Entidades.Quantitativo;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.Domain.Enums;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Sincronismo
{
    /// <summary>
    /// Response of the download sync. StatusCode and StatusMessage report the outcome. The
    /// constructor creates nothing, so every list and group object is null when the JSON omits it.
    /// </summary>
    public class SyncDownload
    {
        /// <summary>
        /// Nothing is initialised, so readers must check each collection for null before iterating.
        /// </summary>
        public SyncDownload()
        {

        }
        /// <summary>
        /// Status da execução
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Mensagem de retorno de executado ok ou erro
        /// </summary>
        public string StatusMessage { get; set; }

        /// <summary>
        /// Lista de Unidades a importar, conforme
        /// Usuario e perfil informados
        /// </summary>
        public List<Unidade> Unidades { get; set; }

        /// <summary>
        /// Lista de Caracterizações
        /// não atualizadas
        /// </summary>
        public List<TarefaCaracterizacao> Caracterizacoes { get; set; }

        /// <summary>
        /// Dados SELSAVIO
        /// </summary>
        public SELSAVIOGeral SELSAVIO { get; set; }

        /// <summary>
        /// Dados WCM
        /// </summary>
        public WCMGeral WCM { get; set; }

        /// <summary>
        /// Dados LOTO
        /// </summary>
        public LOTOGeral LOTO { get; set; }

        /// <summary>
        /// Lista das categorias a baixar
        /// </summary>
        public List<CategoriasControle> CategoriasControle { get; set; }
        /// <summary>
        /// Lista de controles a baixar
        /// </summary>
        public List<Controle> Controles { get; set; }

        /// <summary>
        /// Permissions returned with the download. Like the other lists, this is null when absent.
        /// </summary>
        public List<Permissao> Permissoes { get; set; }

    }
}
