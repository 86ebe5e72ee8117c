using CalleRo.Domain.Entidades.LOTOS;

namespace CalleRo.PCL.Dados
{
    public static class LOTOService
    {
        /// <summary>Envia um mapa LOTO com seus bloqueios: POST com o token APP; devolve o mapa gravado.</summary>
        public static MapaLOTO Post(string URL, string TokenAutenticacao, MapaLOTO Post)
        {
            return ServicoHttp.Post<MapaLOTO>(URL, ServicoHttp.TokenAPP(TokenAutenticacao), Post, "Post", "LOTOService");
        }
    }
}
