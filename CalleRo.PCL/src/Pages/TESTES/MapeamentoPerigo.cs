/*
 * Holds a Perigo with a Unidade task and up to three evidence images as raw bytes.
 */
using CalleRo.Domain.Entidades;

namespace CalleRo.PCL.Pages.TESTES
{
    public class MapeamentoPerigo
    {
        public Perigo Perigo { get; set; }
        public global::Unidade Tarefa { get; set; }
        public byte[] Evidencia1 { get; set; }
        public byte[] Evidencia2 { get; set; }
        public byte[] Evidencia3 { get; set; }



    }
}
