/*
 * Stores a localized row in SQLite with seven language variants of a description and of a
 * criterion, keyed locally by ID and carrying VariavelPessoaExpostaId as a separate serialized
 * field. Descricao and Criterio are computed from LanguageHelper.Lang on every read, so they
 * follow language changes without reloading the row.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class VariavelPessoaExposta
    {
        /// <summary>
        /// SQLite assigns this key on insert; JsonIgnore keeps it out of JSON.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public String Acao { get; set; }
        public Int32 VariavelPessoaExpostaId { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_enUS { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_zhHans { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public String Criterio_ptBR { get; set; }
        public String Criterio_enUS { get; set; }
        public String Criterio_esES { get; set; }
        public String Criterio_itIT { get; set; }
        public String Criterio_zhHans { get; set; }
        public String Criterio_skSK { get; set; }
        public String Criterio_ruRU { get; set; }
        public Int32 GCRecord { get; set; }

        /// <summary>
        /// Not stored. The code is upper-cased before matching, so ptBR gives PTBR and returns
        /// Descricao_ptBR; an unknown code such as pt-BR returns Descricao_enUS.
        /// LanguageHelper.Lang must be non-null, because ToUpper is called on it.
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
        /// Same selection as Descricao over the Criterio_ columns, with the same enUS fallback for
        /// unmatched codes and the same non-null requirement.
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
