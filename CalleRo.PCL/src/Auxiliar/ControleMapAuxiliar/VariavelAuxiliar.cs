/*
 * Checks whether a Mapeamento still lacks required severity or probability inputs, returning true
 * when something is incomplete. Both checks read the Variaveis record referenced by the first
 * configured control to learn which component variables are enabled. When none of them is enabled,
 * the combined Severidade or Probabilidade value itself must be positive.
 */
using System;
using System.Linq;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco.Repositorios;

namespace CalleRo.PCL.Auxiliar.ControleMapAuxiliar
{
    public static class VariavelAuxiliar
    {
        /// <summary>
        /// Verificar se variaveis de severidade estão com valor erro!
        /// </summary>
        /// <param name="MC"></param>
        /// <returns> Retorm True caso Variavel esteja incompleta </returns>
        public static bool ValidarSeveridade(Mapeamento MC)
        {
            // If no control is configured, FirstOrDefault yields null and this line throws; unlike
            // ValidarProbabilidade, nothing here catches it.
            Variaveis VARIAVEIS = VariaveisRepository.GetById(ConfiguracaoControleRepository.GetControles().FirstOrDefault().VariaveisId);

            if (VARIAVEIS.Abrangencia && MC.Abrangencia <= 0)
                return true;
            else if (VARIAVEIS.Consequencia && MC.Consequencia <= 0)
                return true;
            else if (!VARIAVEIS.Abrangencia && !VARIAVEIS.Consequencia && MC.Severidade <= 0)
                return true;
            return false;
        }

        public static bool ValidarProbabilidade(Mapeamento MC)
        {
            try
            {
                var Dados_Classificacao = MapeamentoAuxiliar.RetornarConfigQuanti(MC.Unidade, MC.CondicaoPerigosa);
                Variaveis VARIAVEIS = VariaveisRepository.GetById(ConfiguracaoControleRepository.GetControles().FirstOrDefault().VariaveisId);
                // Exposure time only counts as missing when TipoExposicao is 0, when there is no
                // config for MC.Unidade and MC.CondicaoPerigosa, when the config is marked Quali,
                // or when it has no CLASSE.
                bool ValidarExposicao = MC.TipoExposicao == 0 || Dados_Classificacao == null || Dados_Classificacao["QUALIQUANTI"].ToString() == "Quali" || Dados_Classificacao["CLASSE"] == null;

                if (VARIAVEIS.Exposicao && MC.TempoExposicao <= 0 && ValidarExposicao)
                    return true;
                else if (VARIAVEIS.PessoaExposta && MC.PessoaExposta <= 0)
                    return true;
                else if (VARIAVEIS.ConscienciaPerigo && MC.ConscienciaPerigo <= 0)
                    return true;
                else if (!VARIAVEIS.Exposicao && !VARIAVEIS.PessoaExposta && !VARIAVEIS.ConscienciaPerigo && MC.Probabilidade <= 0)
                    return true;
                return false;
            }
            catch (Exception e)
            {
                // Any exception, such as a missing control or a null QUALIQUANTI value, makes the
                // mapping count as complete.
                return false;
            }
        }
    }
}
