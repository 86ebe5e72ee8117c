/*
 * Holds one row of a multilingual reference table: seven translated descriptions and seven
 * translated criteria, each in its own column, so SQLite.Net stores every language side by side in
 * the same row. Two read-only properties, Descricao and Criterio, choose the column that matches
 * LanguageHelper.Lang at the moment of each read. Changing the language therefore changes what
 * they return without reloading the row. Both carry [Ignore], so the SQLite mapping creates no
 * column for them and only the raw per-language columns are persisted.
 */
using System;
using SQLite.Net.Attributes;
using CalleRo.Domain.Entidades;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class Abrangencia
    {
        /// <summary>
        /// Local SQLite key, generated on insert. [JsonIgnore] leaves it out of JSON, unlike OID
        /// and every other column here.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        [JsonIgnore]
        public int ID { get; set; }
        public string Acao { get; set; }
        /// <summary>
        /// AbrangenciaId and OID both get SQLite indexes, so queries filtering on either column can
        /// use an index instead of scanning the table.
        /// </summary>
        [Indexed]
        public int AbrangenciaId { get; set; }
        [Indexed]
        public int OID { get; set; }
        public string Descricao_enUS { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string Descricao_zhHans { get; set; }
        public string Criterio_enUS { get; set; }
        public string Criterio_ptBR { get; set; }
        public string Criterio_esES { get; set; }
        public string Criterio_itIT { get; set; }
        public string Criterio_skSK { get; set; }
        public string Criterio_ruRU { get; set; }
        public string Criterio_zhHans { get; set; }
        public String SYNC_DATE { get; set; }
        public int GCRecord { get; set; }
        public string CorFundo { get; set; }
        public string CorTexto { get; set; }

        [Ignore]
        public string Descricao
        {
            // The code is upper-cased before matching, so "ptBR" and "PTBR" both reach
            // Descricao_ptBR. A code written as "pt-BR" becomes "PT-BR", matches no case and falls
            // through to English.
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
                    // Any unmatched code, including the empty string, returns the English column.
                    // A null in the chosen language column is returned as is, with no fallback to
                    // English.
                    default:
                        return Descricao_enUS;
                }
            }
        }

        [Ignore]
        public string Criterio
        {
            // Uses the same selection as Descricao on the criteria columns, so the two properties
            // always resolve to the same language for a given LanguageHelper.Lang.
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
    }
}
