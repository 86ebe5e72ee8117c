/*
 * Represents one probability level: a translated label and criterion in seven languages, display
 * colours, an integer range from Inicio to Fim and a double weight, Peso. Rows are kept in SQLite
 * under a generated local key that JSON omits. Descricao and Criterio are unmapped getters that
 * choose the column for LanguageHelper.Lang at each read. The criteria columns are declared after
 * Descricao, which does not change how the getters resolve them.
 */
using System;
using SQLite.Net.Attributes;
using CalleRo.Domain.Entidades;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class Probabilidade
    {
        /// <summary>
        /// Auto-incremented SQLite key. [JsonIgnore] leaves it out of JSON, so identity across
        /// serialization rests on OID.
        /// </summary>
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

        public int Inicio { get; set; }

        public int Fim { get; set; }

        public double Peso { get; set; }

        public int GCRecord { get; set; }


        [Ignore]
        public string Descricao
        {
            get
            {
                // The code is upper-cased, so "ptbr", "ptBR" and "PTBR" all return Descricao_ptBR.
                // Any other code, such as "de", returns Descricao_enUS.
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

        /// <summary>
        /// These seven columns feed the Criterio getter below. They are ordinary mapped properties,
        /// so SQLite.Net stores each one as its own column.
        /// </summary>
        public string Criterio_ptBR { get; set; }

        public string Criterio_enUS { get; set; }

        public string Criterio_esES { get; set; }

        public string Criterio_itIT { get; set; }

        public string Criterio_zhHans { get; set; }

        public string Criterio_skSK { get; set; }

        public string Criterio_ruRU { get; set; }

        [Ignore]
        public string Criterio
        {
            get
            {
                // Resolves exactly like Descricao: upper-cased code, seven matched locales, and
                // English for anything else. A null column is returned unchanged.
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR":
                        return Criterio_ptBR;
                    case "ENUS":
                        return Criterio_enUS;
                    case "ESES":
                        return Criterio_esES;
                    case "ITIT":
                        return Criterio_itIT;
                    case "SKSK":
                        return Criterio_skSK;
                    case "RURU":
                        return Criterio_ruRU;
                    case "ZHHANS":
                        return Criterio_zhHans;
                    default:
                        return Criterio_enUS;
                }
            }
        }
    }
}
