/*
 * Stores a localized lookup row in SQLite: seven language variants of a description and of a
 * criterion, plus colour strings for background and text. Descricao and Criterio pick a variant
 * from LanguageHelper.Lang each time they are read, so their values follow the current language
 * without reloading the row.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class TemposExposicao
    {
        /// <summary>
        /// SQLite fills this key on insert; JsonIgnore omits it from JSON, while OID is serialized.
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
        public String Criterio_enUS { get; set; }
        public String Criterio_ptBR { get; set; }
        public String Criterio_esES { get; set; }
        public String Criterio_itIT { get; set; }
        public String Criterio_skSK { get; set; }
        public String Criterio_ruRU { get; set; }
        public String Criterio_zhHans { get; set; }
        public String SYNC_DATE { get; set; }
        public Int32 GCRecord { get; set; }
        public String CorFundo { get; set; }
        public String CorTexto { get; set; }

        /// <summary>
        /// Unstored. Lang is upper-cased, so ruRU gives RURU and returns Descricao_ruRU; a code
        /// outside the list, for example fr, falls back to Descricao_enUS. LanguageHelper.Lang must
        /// be non-null, because ToUpper is called on it directly.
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

        /// <summary>
        /// Mirrors Descricao for the Criterio_ columns, with the same enUS fallback and the same
        /// non-null requirement.
        /// </summary>
        [Ignore]
        public String Criterio
        {
            get
            {
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR": return this.Criterio_ptBR;
                    case "ENUS": return this.Criterio_enUS;
                    case "ESES": return this.Criterio_esES;
                    case "ITIT": return this.Criterio_itIT;
                    case "SKSK": return this.Criterio_skSK;
                    case "RURU": return this.Criterio_ruRU;
                    case "ZHHANS": return this.Criterio_zhHans;
                    default: return this.Criterio_enUS;
                }
            }
        }
    }
}
