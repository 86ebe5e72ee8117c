using System;

namespace CalleRo.PCL.Dados
{
    public static class BugReportService
    {
        /// <summary>
        /// POST {Username, Texto} com o token APP; o servidor responde true quando registrou o chamado.
        /// Os chamadores só testam o retorno (vários sem try), então qualquer falha devolve false.
        /// </summary>
        public static bool Post(string URL, string TokenAutenticacao, string UserName, string Texto)
        {
            try
            {
                return ServicoHttp.Post<bool>(URL, ServicoHttp.TokenAPP(TokenAutenticacao), new { Username = UserName, Texto = Texto }, "Post", "BugReportService");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
