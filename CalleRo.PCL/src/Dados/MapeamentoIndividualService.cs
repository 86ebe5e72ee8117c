using CalleRo.Domain.Entidades.Sincronismo;

namespace CalleRo.PCL.Dados
{
    public static class MapeamentoIndividualService
    {
        /// <summary>Envia um mapeamento/avaliação: POST com o token APP; devolve as cópias gravadas no servidor.</summary>
        public static SyncAvaliacaoRisco Post(string URL, string TokenAutenticacao, SyncAvaliacaoRisco Post)
        {
            return ServicoHttp.Post<SyncAvaliacaoRisco>(URL, ServicoHttp.TokenAPP(TokenAutenticacao), Post, "Post", "MapeamentoIndividualService");
        }
    }
}
