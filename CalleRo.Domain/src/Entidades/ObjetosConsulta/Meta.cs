/*
 * Holds one target value for a year, with the year kept as text.
 */
namespace CalleRo.Domain.Entidades.ObjetosConsulta
{
    public class Meta
    {
        public Meta()
        {
            
        }

        public string Ano { get; set; }
        public double Valor { get; set; }
    }
}
