/*
 * Holds a Qtde count for one Classe, Unidade, Tipo and MesAno combination, under a local key that
 * JSON omits.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Enums;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class ResultadoAssessmentUnidade
    {
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int IDResultadoAssessment { get; set; }
        public int OID { get; set; }
        public int Classe { get; set; }
        public int Unidade { get; set; }
        public int Tipo { get; set; }
        public DateTime MesAno { get; set; }
        public DateTime SYNC_DATE { get; set; }
        
        /// <summary>
        /// RiscoDepois is not a table column, but it is still written to JSON, and it is null until
        /// assigned.
        /// </summary>
        [Ignore]
        public MatrizRisco RiscoDepois { get; set; }
        public String Acao { get; set; }
        public int Qtde { get; set; }

        public ResultadoAssessmentUnidade(){}
    }
}
