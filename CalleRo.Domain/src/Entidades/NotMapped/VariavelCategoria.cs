/*
 * Ties a VariavelRisco and one OpcaoVariavelRisco to an Assessment string, an assessment option
 * number, an OID, a MobileID and a TipoAvaliacao.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;

namespace CalleRo.Domain.Entidades.NotMapped
{
    public class VariavelCategoria
    {
        public VariavelRisco Variavel { get; set; }
        public OpcaoVariavelRisco Opcao { get; set; }
        public string Assessment { get; set; }
        public int OIDAssesmentOpcao { get; set; }
        public TipoControleAntesDepois TipoAvaliacao { get; set; }
        public int OID { get; set; }
        public string MobileID { get; set; }
        /// <summary>
        /// Both objects are created up front, so Variavel and Opcao can be read without null
        /// checks. The new option already carries a "#FFFFFF" background and "#000000" text.
        /// </summary>
        public VariavelCategoria() 
        {
            Variavel = new VariavelRisco();
            Opcao = new OpcaoVariavelRisco();
        }
    }
}
