/*
 * Holds one MotivoPrediction entry with its text in seven languages, and exposes the text for the
 * current language through Descricao.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class MotivoPrediction
    {
        public MotivoPrediction()
        { }

        public int OID { get; set; }

        public String Acao { get; set; }

        public String Descricao_enUS { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public String Descricao_zhHans { get; set; }
        
        public DateTime SYNC_DATE { get; set; }
        
        /// <summary>
        /// Marked [Ignore] only, so it is not a table column. As a readable public property,
        /// Newtonsoft still writes it to JSON, using the language active when serialization runs.
        /// </summary>
        [Ignore]
        public string Descricao
        {
            // Upper-cases LanguageHelper.Lang, so "esES" selects Descricao_esES. Any code not
            // listed, such as "deDE", returns the Descricao_enUS column.
            get
            {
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
