/*
 * Represents one selectable option of a VariavelRisco, with a Peso, display colors, and
 * descriptions and criteria in seven languages. Descricao and Criterio select text for the current
 * LanguageHelper.Lang on each read. They are not table columns but are still written to JSON. The
 * last three properties carry assessment context in memory only and are neither stored nor
 * serialized.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class OpcaoVariavelRisco
    {
        /// <summary>
        /// Sets the background and text colors once. Unlike MatrizRisco, these are plain
        /// properties, so a later null assignment stays null instead of falling back.
        /// </summary>
        public OpcaoVariavelRisco()
        {
            CorFundo = "#FFFFFF";
            CorTexto = "#000000";
        }

        [PrimaryKey, Ignore, JsonIgnore]
        public int OIDOpcaoVariavelRisco { get; set; }
        public int OID { get; set; }
        /// <summary>
        /// Only this number is persisted. The VariavelRisco object below is excluded from the
        /// table, so it stays null after construction until something assigns it.
        /// </summary>
        public int Variavel { get; set; }
        [Ignore]
        public VariavelRisco VariavelRisco { get; set; }
        public double Peso { get; set; }
        public string CorFundo { get; set; }
        public string CorTexto { get; set; }
        public String Descricao_enUS { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public String Descricao_zhHans { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public String Acao { get; set; }

        [Ignore]
        public string Descricao
        {
           
            // Upper-cases LanguageHelper.Lang, so "itIT" picks Descricao_itIT, and unknown codes
            // fall back to Descricao_enUS.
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

        public String Criterio_ptBR { get; set; }
        public String Criterio_enUS { get; set; }
        public String Criterio_esES { get; set; }
        public String Criterio_itIT { get; set; }
        public String Criterio_zhHans { get; set; }
        public String Criterio_skSK { get; set; }
        public String Criterio_ruRU { get; set; }

        [Ignore]
        public string Criterio
        {
            // Same selection over the Criterio_ columns. A matched language with a null column
            // yields null rather than the English text.
            get
            {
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

        /// <summary>
        /// OIDAssessmentOpcao, OIDServidorAssessment and MobileIDAssessment are in-memory links to
        /// an assessment option, kept out of both the table and JSON.
        /// </summary>
        [Ignore, JsonIgnore]
        public int OIDAssessmentOpcao { get; set; }

        [Ignore, JsonIgnore]
        public int OIDServidorAssessment {get; set;}

        [Ignore, JsonIgnore]
        public string MobileIDAssessment { get; set; }   
      
    }
}
