using CalleRo.Domain;
using CalleRo.Domain.Entidades.BowtieEntidades;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CalleRo.PCL.Dados
{
    /// <summary>
    /// Tarefas do Bowtie, nas URLs da configuração do usuário, com "Authorization: Bearer" e o
    /// accessToken do login Bowtie (App.BowtieLogin).
    /// </summary>
    public static class BowtieService
    {
        private static AuthenticationHeaderValue TokenBowtie()
        {
            return new AuthenticationHeaderValue("Bearer", App.BowtieLogin?.accessToken);
        }

        /// <summary>Grava a avaliação: POST do BowtiePost; devolve o Bowtie atualizado.</summary>
        public static object Post(BowtiePost BWPost, string BowtieTarefasPostURL)
        {
            return ServicoHttp.Post<Bowtie>(BowtieTarefasPostURL, TokenBowtie(), BWPost, "Post", "BowtieService");
        }

        /// <summary>Tarefas do período: POST do filtro BowtieGet.</summary>
        public static List<Bowtie> Get(BowtieGet Filtro, string BowtieTarefasGetURL)
        {
            return ServicoHttp.Post<List<Bowtie>>(BowtieTarefasGetURL, TokenBowtie(), Filtro, "Get", "BowtieService");
        }

        /// <summary>
        /// Uma tarefa: GET BowtieTarefasGetURL + "/" + id. A leitura é feita já na chamada (o chamador
        /// está numa thread de fundo dentro de try) e o resultado volta como Task concluída.
        /// </summary>
        public static Task<Bowtie> GetBowtieEdit(int id)
        {
            var URL = App.UsuarioLogado.Config.BowtieTarefasGetURL + "/" + id;
            return Task.FromResult(ServicoHttp.Get<Bowtie>(URL, TokenBowtie(), "GetBowtieEdit", "BowtieService"));
        }

        /// <summary>Usuários que podem responder por uma ação: GET BowtieTarefasGetURL + "/Responsaveis".</summary>
        public static List<Usuario> GetUsuarios()
        {
            var URL = App.UsuarioLogado.Config.BowtieTarefasGetURL + "/Responsaveis";
            return ServicoHttp.Get<List<Usuario>>(URL, TokenBowtie(), "GetUsuarios", "BowtieService");
        }
    }
}
