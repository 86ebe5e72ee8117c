/*
 * Holds one stored result row keyed by a SQLite auto-increment id. Unidade and Classe are stored
 * integers, while _Unidade and ClasseRisco are unstored object counterparts.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{

    public class ResultadoMapeamentoUnidade
    {
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int IDResultadoMapeamentoUnidade { get; set; }
        public int Unidade { get; set; }
        public int Tipo { get; set; }
        public int Classe { get; set; }
        public int Qtde { get; set; }
        public DateTime MesAno { get; set; }
        public double RiscoPresente { get; set; }
   
        [Ignore]
        public Unidade _Unidade { get; set; }

        [Ignore]
        public ClassesRisco ClasseRisco { get; set; }

        /// <summary>
        /// Starts both unstored objects as empty instances so they are non-null, and stamps MesAno
        /// with the current local time; a loader that sets MesAno afterwards replaces it.
        /// </summary>
        public ResultadoMapeamentoUnidade()
        {
            _Unidade = new Unidade();
            ClasseRisco = new ClassesRisco();
            MesAno = DateTime.Now;
        }
    }
}
