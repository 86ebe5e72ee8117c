/*
 * Describes one LOTO energy type, with descriptions and criteria in seven languages plus
 * background and text colours. The Descricao property chooses the description for the current
 * language, read from LanguageHelper.Lang.
 */
using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace CalleRo.Domain.Entidades.LOTOS
{
    public class EnergiaLOTO
    {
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
        public string CorFundo { get; set; }
        public string CorTexto { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public string GCRecord { get; set; }

        /// <summary>
        /// The SQLite Ignore attribute keeps this computed property out of the local table.
        /// </summary>
        [Ignore]
        public string Descricao
        {
            get
            {
                // The language code is upper-cased before matching, so "ptBR" and "PTBR" both
                // select the Portuguese text.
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

                    // Any other code, for example "FRFR" or an empty string, falls back to the
                    // English description.
                    default:
                        return Descricao_enUS;
                }
            }
        }
    }
}
