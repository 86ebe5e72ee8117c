using CalleRo.Domain.Entidades.ObjetosConsulta;

namespace CalleRo.PCL.Dados
{
    public static class FatorRiscoService
    {
        /// <summary>Evolução do fator de risco da unidade: GET com o token APP.</summary>
        public static EvolucaoSELSAVIO Get(string URL, string TokenAutenticacao)
        {
            return ServicoHttp.Get<EvolucaoSELSAVIO>(URL, ServicoHttp.TokenAPP(TokenAutenticacao), "Get", "FatorRiscoService");
        }
    }
}
