/*
 * Localized lookup record stored in SQLite, with one column per language. Descricao picks one of
 * them by reading the static LanguageHelper.Lang, so SetLanguage must run before any read.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class Agente
    {
        /// <summary>
        /// SQLite assigns this local key on insert, and JsonIgnore leaves it out of JSON in both
        /// directions.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int ID { get; set; }

        public string Acao { get; set; }

		public int OID { get; set; }

		public string Descricao_enUS
		{
			get;set;
		}

		public string Descricao_ptBR
		{
			get; set;
		}

		public string Descricao_esES
		{
			get;set;
		}

		public string Descricao_itIT
		{
			get;set;
		}

		public string Descricao_skSK
		{
			get; set;
		}

		public string Descricao_ruRU
		{
			get; set;
		}

        public string Descricao_zhHans
        {
            get; set;
        }

        public string SYNC_DATE { get; set; }

        public int GCRecord { get; set; }

        /// <summary>
        /// Ignore keeps this computed value out of the table.
        /// </summary>
        [Ignore]
        public string Descricao
        {
            get
            {
                // Lang is uppercased first, so "ptBR" and "PTBR" both reach Descricao_ptBR; a null
                // Lang throws NullReferenceException here.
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
                    // Unmatched codes fall back to English: "pt-BR" becomes "PT-BR", hits no case
                    // and returns Descricao_enUS.
                    default:
                        return this.Descricao_enUS;
					
                }
            }
        }
    }
}
