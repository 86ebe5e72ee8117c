using CalleRo.Domain.Entidades.Sincronismo;

namespace CalleRo.PCL.Dados
{
    public static class SincronizacaoService
    {
        /// <summary>Sincronismo geral: POST do SyncUpload com o token APP; devolve o SyncDownload.</summary>
        public static SyncDownload Get(string URL, string TokenAutenticacao, SyncUpload DadosPost)
        {
            return ServicoHttp.Post<SyncDownload>(URL, ServicoHttp.TokenAPP(TokenAutenticacao), DadosPost, "Get", "SincronizacaoService");
        }
    }
}
