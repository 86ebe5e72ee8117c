using CalleRo.Domain.Entidades.Sincronismo;

namespace CalleRo.PCL.Dados
{
    public static class SELSAVIOTarefaService
    {
        /// <summary>Envia uma tarefa (e sua caracterização nova): POST com o token APP; devolve as cópias gravadas.</summary>
        public static SELSAVIOTarefa Post(string URL, string TokenAutenticacao, SELSAVIOTarefa Post)
        {
            return ServicoHttp.Post<SELSAVIOTarefa>(URL, ServicoHttp.TokenAPP(TokenAutenticacao), Post, "Post", "SELSAVIOTarefaService");
        }
    }
}
