/*
 * Groups a Mapeamento with its selected MedidaControle list and its JustificativaAlteracao
 * evidence list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace CalleRo.Domain.Entidades.NotMapped
{
    public class MapeamentoSalvar        
    {
        /// <summary>
        /// Starts every member non-null and empty, so callers can add items at once. A setter can
        /// still put null back.
        /// </summary>
        public MapeamentoSalvar()
        {
            Mapeamento = new Mapeamento();
            ControlesSelecionados = new List<MedidaControle>();
            Evidencias = new List<JustificativaAlteracao>();
        }       
    
        public Mapeamento Mapeamento { get; set; }
        public List<MedidaControle> ControlesSelecionados { get; set; }
        public List<JustificativaAlteracao> Evidencias { get; set; }
    }
}
