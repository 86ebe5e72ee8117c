/*
 * Holds one consequence entry with seven translated descriptions, seven translated criteria,
 * display colours, an action string, a text sync date and a GCRecord value. SQLite.Net persists
 * every per-language column in the same row under a generated local key. Descricao and Criterio
 * are computed on each read from LanguageHelper.Lang and marked [Ignore], so they are never
 * stored. A change of language is therefore reflected immediately by both properties.
 */
using System;
using SQLite.Net.Attributes;
using CalleRo.Domain.Entidades;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class Consequencia
    {
        /// <summary>
        /// Auto-incremented SQLite key assigned on insert. [JsonIgnore] excludes it from JSON, so
        /// only OID and the data columns appear in serialized output.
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
            get
            {
                // Worked case: with Lang = "itIT", ToUpper gives "ITIT" and the getter returns
                // Descricao_itIT. With Lang = "fr", "FR" matches nothing and the default branch
                // returns Descricao_enUS. A null in the selected column comes back as null.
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
        public string Criterio
        {
            get
            {
                // Mirrors the Descricao switch over the criteria columns, so both properties
                // always pick the same language for one value of LanguageHelper.Lang.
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
