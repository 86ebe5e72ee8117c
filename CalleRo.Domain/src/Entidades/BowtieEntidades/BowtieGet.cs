using System;

namespace CalleRo.Domain.Entidades.BowtieEntidades
{
    /// <summary>
    /// Entidade auxiliar para montar os parametros de pesquisa
    /// (período e Boolean)
    /// </summary>
    public class BowtieGet
    {
        public DateTime de { get; set; }
        public DateTime ate { get; set; }
        public bool mostrarConcluidas { get; set; }

        /// <summary>
        /// Método construtor que define o período da pesquisa
        /// e se as concluídas devem ser exibidas
        /// </summary>
        /// <param name="De">De.</param>
        /// <param name="Ate">Ate.</param>
        /// <param name="MostrarConcluidas">If set to <c>true</c> mostrar concluidas.</param>
        public BowtieGet(DateTime De, DateTime Ate, bool MostrarConcluidas)
        {

            // The period is stored as given. Nothing checks that De comes before Ate, and the
            // DateTime kinds are left unchanged.
            de = De;
            ate = Ate;
            mostrarConcluidas = MostrarConcluidas;
        }
    }
}
