/*
 * Defines one VariavelRisco with a Tipo, a Metodo and descriptions in seven languages under a
 * local AutoIncrement key. It also carries an in-memory list of its options.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades
{
    public class VariavelRisco
    {
        public VariavelRisco()
        {}
        /// <summary>
        /// Local key assigned by SQLite and left out of JSON; OID is the identifier that appears in
        /// serialized output.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int OIDVariavelRisco { get; set; }
        public int OID { get; set; }
        public int Tipo { get; set; }
        public int Metodo { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_enUS { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_zhHans { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public String Acao { get; set; }
        [Ignore]
        public String Descricao
        {
            // Upper-cases LanguageHelper.Lang on each read, so "zhHans" becomes "ZHHANS" and
            // selects Descricao_zhHans, while unknown codes return Descricao_enUS. The property is
            // not stored but is written to JSON.
            get
            {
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

        /// <summary>
        /// Not a table column and not created by the constructor, so it is null until assigned.
        /// </summary>
        [Ignore]
        public List<OpcaoVariavelRisco> ListaOpcaoVariavelRisco { get; set; }
    }
}
