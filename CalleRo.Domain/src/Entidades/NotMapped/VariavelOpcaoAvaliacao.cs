/*
 * Flat pairing of a variable and an option, by number and description, with display colors, a
 * Mensagem and a SelecaoPermitida flag.
 */
namespace CalleRo.Domain.Entidades.NotMapped
{
    public class VariavelOpcaoAvaliacao
    {
        public int OIDVariavel { get; set; }
        public int OIDOpcao { get; set; }
        public string VariavelDescricao { get; set; }
        public string OpcaoDescricao { get; set; }
        public string CorTexto { get; set; }
        public string CorFundo { get; set; }
        public string Mensagem { get; set; }
        public bool SelecaoPermitida { get; set; }

        /// <summary>
        /// The defaults allow selection and use "#000000" text on "#FFFFFF", the same colors a new
        /// OpcaoVariavelRisco starts with.
        /// </summary>
        public VariavelOpcaoAvaliacao()
        {
            SelecaoPermitida = true;
            CorTexto = "#000000";
            CorFundo = "#FFFFFF";
        }
    }
}
