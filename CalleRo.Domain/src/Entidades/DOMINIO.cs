/*
 * Stores a localized lookup row in a local SQLite table with seven description variants; Descricao
 * picks one of them from LanguageHelper.Lang on each read.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class Dominio
    {
        /// <summary>
        /// Auto-increment SQLite key, excluded from JSON by JsonIgnore, unlike OID, which is
        /// serialized.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public String Acao { get; set; }
        public Int32 OID { get; set; }
        public String Descricao_enUS { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public String Descricao_zhHans { get; set; }
        public String SYNC_DATE { get; set; }
        public Int32 GCRecord { get; set; }

        /// <summary>
        /// Computed, not stored. The upper-cased language code picks a column, so ESES gives
        /// Descricao_esES. Any unmatched code, including a bare es, returns Descricao_enUS, and a
        /// null LanguageHelper.Lang throws.
        /// </summary>
        [Ignore]
        public String Descricao
        {
            get
            {
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR": return this.Descricao_ptBR;
                    case "ENUS": return this.Descricao_enUS;
                    case "ESES": return this.Descricao_esES;
                    case "ITIT": return this.Descricao_itIT;
                    case "SKSK": return this.Descricao_skSK;
                    case "RURU": return this.Descricao_ruRU;
                    case "ZHHANS": return this.Descricao_zhHans;
                    default: return this.Descricao_enUS;
                }
            }
        }
    }
}
