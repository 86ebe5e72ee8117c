using CalleRo.Domain.Entidades;
using System.Collections.Generic;

namespace CalleRo.PCL.Dados
{
    public static class UnidadeSequenciaService
    {
        /// <summary>
        /// Posts the task order and returns the server's reply (a JSON null body yields null). Every
        /// failure, including an empty upload and a non-success status (its ReasonPhrase), is rethrown
        /// as a plain Exception "Método: Post &lt;br/&gt; Classe: UnidadeSequenciaService &lt;br/&gt; " + message.
        /// </summary>
        public static List<UnidadeSequencia> Post(string URL, string TokenAutenticacao, List<UnidadeSequencia> Post)
        {
            return ServicoHttp.Post<List<UnidadeSequencia>>(URL, ServicoHttp.TokenAPP(TokenAutenticacao), Post, "Post", "UnidadeSequenciaService");
        }
    }
}
