/*
 * Represents one risk class: a translated label, background and text colours, an integer range
 * from Inicio to Fim, and two double weights, Peso and PesoAplicavel. Rows are stored in SQLite
 * under a generated local key that JSON output skips. The constructor gives every new instance
 * white background and black text. Descricao resolves the label for the current
 * LanguageHelper.Lang on each read and is not mapped to a column.
 */
using System;
using SQLite.Net.Attributes;
using CalleRo.Domain.Entidades;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class ClassesRisco
    {
        [PrimaryKey,AutoIncrement]
        [JsonIgnore]
        public int ID { get; set; }

        public string Acao { get; set; }

        public int OID { get; set; }

        public string Descricao_enUS { get; set; }

        public string Descricao_ptBR { get; set; }

        public string Descricao_esES { get; set; }

        public string Descricao_itIT { get; set; }

        public string Descricao_skSK { get; set; }

        public string Descricao_ruRU { get; set; }

        public string Descricao_zhHans { get; set; }

        public String SYNC_DATE { get; set; }

        public string CorFundo { get; set; }

        public string CorTexto { get; set; }

        public int GCRecord { get; set; }

        public int Inicio { get; set; }

        public int Fim { get; set; }

        public double Peso { get; set; }

        public double PesoAplicavel { get; set; }

        /// <summary>
        /// New instances start with hex white background and black text, so an object built in code
        /// has readable colours before any data is loaded. Values assigned afterwards, for example
        /// from storage or JSON, replace these defaults.
        /// </summary>
        public ClassesRisco()
        {
            CorFundo = "#FFFFFF";
            CorTexto = "#000000";
        }

        [Ignore]
        public string Descricao
        {
            get
            {
                // Matching is on the upper-cased code, so "esES" selects Descricao_esES. Any code
                // outside the seven cases yields the English text, and a null column is returned
                // as null.
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR":
                        return Descricao_ptBR;
                    case "ENUS":
                        return Descricao_enUS;
                    case "ESES":
                        return Descricao_esES;
                    case "ITIT":
                        return Descricao_itIT;
                    case "SKSK":
                        return Descricao_skSK;
                    case "RURU":
                        return Descricao_ruRU;
                    case "ZHHANS":
                        return Descricao_zhHans;
                    default:
                        return Descricao_enUS;
                }
            }
        }
    }
}
