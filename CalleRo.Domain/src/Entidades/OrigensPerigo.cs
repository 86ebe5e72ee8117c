using Newtonsoft.Json;
using System;

namespace CalleRo.Domain.Entidades
{
    /// <summary>
    /// Hazard source, with its description stored once per supported language.
    /// </summary>
    public class OrigensPerigo
    {
        /// <summary>
        /// Identificador da linha
        /// </summary>
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        [JsonIgnore]
        public int ID { get; set; }

        /// <summary>
        /// AC
        /// </summary>
        public String Acao { get; set; }
        /// <summary>
        /// OID
        /// </summary>
        public int OID { get; set; }

        /// <summary>
        /// Descricao da origem de perigo (en-US).
        /// </summary>
        public String Descricao_enUS { get; set; }

        /// <summary>
        /// Descricao da origem de perigo (pt-BR).
        /// </summary>
        public String Descricao_ptBR { get; set; }

        /// <summary>
        /// Descricao da origem de perigo (es-ES).
        /// </summary>
        public String Descricao_esES { get; set; }

        /// <summary>
        /// Descricao da origem de perigo (it-IT).
        /// </summary>
        public String Descricao_itIT { get; set; }

        /// <summary>
        /// Descricao da origem de perigo (sk-SK).
        /// </summary>
        public String Descricao_skSK { get; set; }

        /// <summary>
        /// Descricao da origem de perigo (ru-RU).
        /// </summary>
        public String Descricao_ruRU { get; set; }

        /// <summary>
        /// Descricao da origem de perigo (zh-Hans).
        /// </summary>
        public String Descricao_zhHans { get; set; }

        /// <summary>
        /// SYNC_DATE
        /// </summary>
        public String SYNC_DATE { get; set; }
        /// <summary>
        /// GCRecord
        /// </summary>
        public int GCRecord { get; set; }

        /// <summary>
        /// Descricao da origem de perigo, no idioma do aplicativo.
        /// </summary>
        [SQLite.Net.Attributes.Ignore]
        public String Descricao
        {
            get
            {
                // Codes are compared upper-cased and without hyphens, so "ptBR" and "PTBR" both
                // match, while "pt-BR" falls through to the default. LanguageHelper.Lang must not
                // be null.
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
                    // Any unrecognised language falls back to English. The result is still null
                    // when that column is unset.
                    default:
                        return this.Descricao_enUS;
                }
            }
        }
    }
}
