/*
 * Carries lists of Mapeamento, MedidaControle and JustificativaAlteracao records together. The
 * constructor creates all three empty, so a fresh instance never holds a null list.
 */
using CalleRo.Domain.Entidades.Modalidades;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.NotMapped
{
    public class PostObject
    {
        public PostObject()
        {
            Mapeamentos = new List<Mapeamento>();
            MedidaControle = new List<MedidaControle>();
            JustificativaAlteracao = new List<Entidades.JustificativaAlteracao>();
        }
        public List<Mapeamento> Mapeamentos { get; set; }
        public List<MedidaControle> MedidaControle { get; set; }
        public List<JustificativaAlteracao> JustificativaAlteracao { get; set; }
    }
}
