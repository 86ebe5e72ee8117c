/*
 * Describes one category of undesired event: a sequence number, seven translated descriptions,
 * three boolean flags, an action string and a sync timestamp. Descricao picks the description for
 * the current LanguageHelper.Lang on each read, and [Ignore] keeps that property out of the SQLite
 * mapping. Unlike the classes here that use a generated key, this one declares no primary key
 * attribute, and its SYNC_DATE is a DateTime rather than text.
 */
using System;
using SQLite.Net.Attributes;

namespace CalleRo.Domain.Entidades
{
    public class CategoriaEventoIndesejado
    {
        public CategoriaEventoIndesejado()
        {
        }

        public int OID { get; set; }

        public int Sequencia { get; set; }

        public string Descricao_enUS { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string Descricao_zhHans { get; set; }

        public bool SELSAVIO { get; set; }

        /// <summary>
        /// Predição
        /// </summary>
        public bool Prediction { get; set; }

        /// <summary>
        /// Avaliação
        /// </summary>
        public bool Assessment { get; set; }

        public DateTime SYNC_DATE { get; set; }

        public string Acao { get; set; }

        [Ignore]
        public string Descricao
        {
            get
            {
                // Matching uses the upper-cased code, so "ruRU" selects Descricao_ruRU, while any
                // code outside the seven cases returns Descricao_enUS. A null translation is
                // returned unchanged rather than replaced by the English text.
                switch (LanguageHelper.Lang.ToUpper())
                {
                    case "PTBR":
                        return Descricao_ptBR;
                    case "ENUS":
                        return Descricao_enUS;
                    case "ESES":
                        return Descricao_esES;
                    case "ITIT":
                        return Descricao_itIT;
                    case "SKSK":
                        return Descricao_skSK;
                    case "RURU":
                        return Descricao_ruRU;
                    case "ZHHANS":
                        return Descricao_zhHans;
                    default:
                        return Descricao_enUS;
                }
            }
        }
    }
}
