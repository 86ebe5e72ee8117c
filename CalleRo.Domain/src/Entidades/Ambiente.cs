/*
 * Lookup row persisted in SQLite with one text column per language; Descricao chooses among them
 * using the shared LanguageHelper.Lang.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class Ambiente
    {
        /// <summary>
        /// Local auto-increment key, set by SQLite on insert and excluded from JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int ID { get; set; }
        public int OID { get; set; }
        public string Descricao_enUS { get; set; }

        public string Descricao_ptBR { get; set; }

        public string Descricao_esES { get; set; }

        public string Descricao_itIT { get; set; }

        public string Descricao_skSK { get; set; }

        public string Descricao_ruRU { get; set; }

        public string Descricao_zhHans { get; set; }

        public string SYNC_DATE { get; set; }

        public string Acao { get; set; }

        public int GCRecord { get; set; }

        /// <summary>
        /// Not a column; it reads the translation for the current language each time it is
        /// accessed.
        /// </summary>
        [Ignore]
        public string Descricao
        {
            get
            {
                // Matching ignores case because Lang is uppercased, so "esES" selects
                // Descricao_esES; Lang must not be null.
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR":
                        return this.Descricao_ptBR;
                    case "ENUS":
                        return this.Descricao_enUS;
                    case "ESES":
                        return this.Descricao_esES;
                    case "ITIT":
                        return this.Descricao_itIT;
                    case "SKSK":
                        return this.Descricao_skSK;
                    case "RURU":
                        return this.Descricao_ruRU;
                    case "ZHHANS":
                        return this.Descricao_zhHans;
                    // Codes outside the seven listed, such as "fr", return the English text.
                    default:
                        return this.Descricao_enUS;
                }
            }
        }

        /// <summary>
        /// In-memory flag only: Ignore keeps it out of the table and JsonIgnore keeps it out of
        /// JSON.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public bool Flegado { get; set; }
    }
}
