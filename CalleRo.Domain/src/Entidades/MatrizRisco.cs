/*
 * Describes one risk matrix entry: a numeric Inicio to Fim range with a Peso, display colors, and
 * descriptions and criteria in seven languages, stored under a local AutoIncrement key. Descricao
 * and Criterio pick the text for the current LanguageHelper.Lang on each read. Both are kept out
 * of the table and out of JSON, so only the per-language columns are stored or sent.
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using CalleRo.Domain.Enums;

namespace CalleRo.Domain.Entidades
{
    public class MatrizRisco
    {
        //PROPRIEDADES
        #region Propriedades

        public MatrizRisco()
        {}

        /// <summary>
        /// Local key assigned by SQLite on insert and excluded from JSON, so serialized output
        /// carries OID but never this key.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int OIDMatrizRisco { get; set; }
        public int OID { get; set; }
        public int Tipo { get; set; }
        /// <summary>
        /// Private backing store for CorFundo. Newtonsoft does not serialize private properties by
        /// default, so JSON carries the public value with its fallback applied.
        /// </summary>
        private string _CorFundo { get; set; }
        public string CorFundo { 
            // Only null triggers the fallback, and an empty string is returned as is. A new
            // MatrizRisco therefore reports "#dbdbdb" before any color is set.
            get 
            { 
                if(_CorFundo == null)
                    return "#dbdbdb";
                
                return _CorFundo;
            }
            
            set { _CorFundo = value; } }
        private string _CorTexto { get; set; }
        public string CorTexto { 
            // Same null-only fallback as CorFundo, so an unset text color reads as "#000000".
            get 
            { 
                if(_CorTexto == null)
                    return "#000000";
                
                return _CorTexto;
            }
            set { _CorTexto = value; } }
        public double Inicio { get; set; }
        public double Fim { get; set; }
        public double Peso { get; set; }
        public int MatrizAceitavel { get; set; }
        public int Metodo { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public String Acao { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_enUS { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_zhHans { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public String Criterio_ptBR { get; set; }
        public String Criterio_enUS { get; set; }
        public String Criterio_esES { get; set; }
        public String Criterio_itIT { get; set; }
        public String Criterio_zhHans { get; set; }
        public String Criterio_skSK { get; set; }
        public String Criterio_ruRU { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Descricao
        {
           // Reads LanguageHelper.Lang on every access and upper-cases it, so "ptBR" and "PtBr"
           // both map to Descricao_ptBR. Any unlisted code, for example "frFR", falls back to
           // Descricao_enUS. A matched language whose column is null returns null, not the English
           // text.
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

        [Ignore]
        [JsonIgnore]
        public string Criterio
        {
            // Same language selection as Descricao, applied to the Criterio_ columns, with
            // Criterio_enUS as the fallback for unknown codes.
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
        
        #endregion

        /// <summary>
        /// Stored as a SQLite column but left out of JSON, so this state stays local.
        /// </summary>
        [JsonIgnore]
        public TipoModificado Modificado { get; set; }
    }
}
