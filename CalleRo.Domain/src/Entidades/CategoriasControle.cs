/*
 * Lookup row stored in SQLite, holding per-language descriptions plus image and score fields.
 * Descricao resolves its text through LanguageHelper.Lang, and the write-only WCMA and WCMP
 * setters forward into the stored Assessment and Prediction columns.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Entidades;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class CategoriasControle
    {
        /// <summary>
        /// Key generated by SQLite on insert; it is never read from or written to JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int ID { get; set; }

        public string Acao { get; set; }

        public int OID { get; set; }

        public string Descricao_enUS { get; set; }

        public string Descricao_ptBR { get; set; }

        public string Descricao_esES { get; set; }

        public string Descricao_itIT { get; set; }

        public string Descricao_skSK { get; set; }

        public string Descricao_ruRU { get; set; }

        public string Descricao_zhHans { get; set; }

        public string SYNC_DATE { get; set; }

        public int GCRecord { get; set; }

        /// <summary>
        /// Kept in memory only; NomeImagem, just below, is the persisted column.
        /// </summary>
        [Ignore]
        public string URLImagem { get; set; }

        public string NomeImagem { get; set; }

        [Ignore]
        public string Descricao
        {
            get
            {
                // Uppercasing lets "itIT" or "ITIT" select Descricao_itIT; a null Lang throws
                // before any case is tried.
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
                    // Unknown codes, e.g. "deDE", yield Descricao_enUS.
                    default:
                        return this.Descricao_enUS;
                }
            }
        }

        public int SELSAVIO { get; set; }

        /// <summary>
        /// Write-only alias: assigning 3 sets Assessment to 3. It has no getter, and Ignore keeps
        /// it off the table.
        /// </summary>
        [Ignore]
        public int WCMA
        {
            set
            {
                this.Assessment = value;
            }
        }

        /// <summary>
        /// Same pattern for Prediction; reads must go through Prediction itself.
        /// </summary>
        [Ignore]
        public int WCMP
        {
            set
            {
                this.Prediction = value;
            }
        }

        public int Assessment { get; set; }

        public int Prediction { get; set; }

        public int Sequencia { get; set; }
    }
}
