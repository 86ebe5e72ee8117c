/*
 * Holds one control entry: seven translated descriptions, an Assessment flag, a DateTime sync
 * timestamp and an action string, stored in SQLite under a generated key. Descricao picks the
 * description for the current LanguageHelper.Lang on each read and is excluded from the table by
 * [Ignore].
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class ControleWCM_Descontinuado
    {
        /// <summary>
        /// The attribute line is followed by a blank line but still applies to IDControleWCM,
        /// making it the auto-incremented SQLite key that JSON output skips.
        /// </summary>
        [PrimaryKey, JsonIgnore, AutoIncrement]

        public int IDControleWCM { get; set; }

        public int OID { get; set; }

        public string Descricao_enUS { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string Descricao_zhHans { get; set; }

        public bool Assessment { get; set; }

        public DateTime SYNC_DATE { get; set; }

        public string Acao { get; set; }

        [Ignore]
        public string Descricao
        {
            get
            {
                // Upper-casing makes "zhHans" match "ZHHANS" and return Descricao_zhHans. Unknown
                // codes get English, and null columns are returned unchanged.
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
