/*
 * Stores a localized lookup row in SQLite with seven description variants. Descricao selects one
 * of them from LanguageHelper.Lang each time it is read.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class EficaciasControle
    {
        /// <summary>
        /// SQLite assigns this key on insert; JsonIgnore leaves it out of JSON, while OID is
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
        /// Kept out of the table by Ignore. Lang is upper-cased first, so itIT or ITIT both give
        /// Descricao_itIT; codes not listed return Descricao_enUS, and a null Lang throws.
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
