/*
 * Describes one Perigo with a Sequencia, a Codigo, an image URL, a Categoria number and
 * descriptions in seven languages, stored under a local AutoIncrement key. DiretorioImagem
 * supplies a fallback file name when unset. NomeImagem and Descricao are computed on each read and
 * kept out of the table and JSON.
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using CalleRo.Domain.Enums;
using System.Linq;

namespace CalleRo.Domain.Entidades
{
    public class Perigo
    {
        //PROPRIEDADES
        #region Propriedades

        [PrimaryKey, AutoIncrement]
        public int IDPerigo { get; set; }
        public int OID { get; set; }
        public int Sequencia { get; set; }
        public string Codigo { get; set; }
        public String Descricao_enUS { get; set; }
        public String Descricao_ptBR { get; set; }
        public String Descricao_esES { get; set; }
        public String Descricao_itIT { get; set; }
        public String Descricao_skSK { get; set; }
        public String Descricao_ruRU { get; set; }
        public String Descricao_zhHans { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public String URLImagem { get; set; }


        [Ignore, JsonIgnore]
        public string NomeImagem 
        { 
            // Takes the text after the last '/', so "a/b/c.png" gives "c.png", and a value with no
            // '/' comes back whole. URLImagem must be non-null for this to work.
            get 
            { 
                return URLImagem.Split('/').Last(); 
            } 
        }
        [JsonIgnore]
        private string _DiretorioImagem;
        public string DiretorioImagem 
        {                 
            // A null or empty value falls back to "perigo.png", so readers, and JSON output,
            // always get a file name even when none was set.
            get 
            {
                if (string.IsNullOrEmpty(this._DiretorioImagem))
                {
                    return "perigo.png";
                }
                else
                {
                    return _DiretorioImagem;
                }
                
            }
            set { _DiretorioImagem = value; } 
        }
        
        /// <summary>
        /// Only the category number is persisted. CategoriaPerigo below is neither stored nor
        /// serialized and starts null.
        /// </summary>
        public int Categoria { get; set; }

        [Ignore,JsonIgnore]
        public CategoriaEventoIndesejado CategoriaPerigo { get; set; }
        
        
        public String Acao { get; set; }

        
        [Ignore, JsonIgnore]
        public string Descricao
        {
           // Upper-cases LanguageHelper.Lang, so "ruRU" selects Descricao_ruRU, and any unlisted
           // code returns Descricao_enUS.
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
        #endregion

    }
}
