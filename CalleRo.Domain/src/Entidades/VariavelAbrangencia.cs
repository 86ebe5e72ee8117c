/*
 * Stores a localized row in SQLite with seven description variants and seven Dominio_ text
 * variants. Only the descriptions have a language-selecting property, so Dominio text must be read
 * directly from its suffixed column.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class VariavelAbrangencia
    {
        /// <summary>
        /// Local SQLite key excluded from JSON; VariavelAbrangenciaId is serialized.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public String Acao { get; set; }
        public Int32 VariavelAbrangenciaId { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_enUS { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_zhHans { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public String Dominio_ptBR { get; set; }
        public String Dominio_enUS { get; set; }
        public String Dominio_esES { get; set; }
        public String Dominio_itIT { get; set; }
        public String Dominio_zhHans { get; set; }
        public String Dominio_skSK { get; set; }
        public String Dominio_ruRU { get; set; }

        /// <summary>
        /// Unstored. It upper-cases LanguageHelper.Lang and picks a column, so RURU gives
        /// Descricao_ruRU; any other code returns Descricao_enUS, and a null Lang throws.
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
        /// Stored as an ordinary column; the Ignore attribute above applies only to Descricao.
        /// </summary>
        public Int32 GCRecord { get; set; }
    }
}
