/*
 * Holds one selectable option with its text, its selection state and an Outro flag.
 */
namespace CalleRo.Domain.Entidades.LOTOS
{
    public class LOTOOpcao
    {
        public string Descricao { get; set; }
        public bool Selecionado { get; set; }
        public bool Outro { get; set; }
    }
}
