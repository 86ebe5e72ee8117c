using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.BowtieEntidades
{
    public class BowtieGroup
    {
        /// <summary>
        /// Descrição do evento indesejado que aparece no cabeçalho do grupo
        /// </summary>
        public string Descricao { get; set; }
        /// <summary>
        /// Tipo do evento indesejado
        /// </summary>
        public int Tipo { get; set; }
        /// <summary>
        /// Quantidade de bowties referente a este tipo de evento
        /// </summary>
        public int Quantidade { get; set; }
        /// <summary>
        /// Cor de fundo do cabeçalho na listview
        /// dependente da plataforma, então vem formatada
        /// em RGBA
        /// </summary>
        public string CorFundo { get; set; }
        /// <summary>
        /// Lista de bowties tratados neste objeto
        /// </summary>
        public List<Bowtie> BowTies { get; set; }
        /// <summary>
        /// BowTies starts empty so a group can be filled item by item. Quantidade is set separately
        /// and is not kept in step with BowTies.Count.
        /// </summary>
        public BowtieGroup()
        {
            BowTies = new List<Bowtie>();
        }
    }
}
