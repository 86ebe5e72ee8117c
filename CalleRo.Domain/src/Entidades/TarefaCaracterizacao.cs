/*
 * Stores a localized task row in SQLite that can also be created locally. SetarDescricao writes
 * one text into all seven language columns, and Descricao reads back the column that matches
 * LanguageHelper.Lang.
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class TarefaCaracterizacao
    {
        /// <summary>
        /// SQLite auto-increment key; unlike the lookup entities, it has no JsonIgnore, so it is
        /// serialized.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int OID { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_enUS { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_zhHans { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string GCRecord { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public string MobileID { get; set; }
        /// <summary>
        /// Ignore keeps Acao out of the table while JSON still carries it; NovoRegistro below is
        /// the reverse, stored but not serialized.
        /// </summary>
        [Ignore]
        public string Acao { get; set; }
        [JsonIgnore]
        public bool NovoRegistro { get; set; }



        /// <summary>
        /// Excluded from both the table and JSON. Lang is upper-cased before matching, unmatched
        /// codes fall back to Descricao_enUS, and a null Lang throws.
        /// </summary>
        [Ignore, JsonIgnore]
        public string Descricao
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
        /// Afterwards Descricao returns the same text whatever LanguageHelper.Lang is; for example,
        /// SetarDescricao("X") sets every variant to X.
        /// </summary>
        public void SetarDescricao(string Descricao)
        {
            Descricao_enUS = Descricao;
            Descricao_ptBR = Descricao;
            Descricao_esES = Descricao;
            Descricao_itIT = Descricao;
            Descricao_ruRU = Descricao;
            Descricao_skSK = Descricao;
            Descricao_zhHans = Descricao;
        }
    }
}
