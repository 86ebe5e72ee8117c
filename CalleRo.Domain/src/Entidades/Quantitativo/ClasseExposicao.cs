/*
 * Describes one exposure class: descriptions and criteria in seven languages, background and text
 * colours, a GCRecord value and a sync date stored as a string.
 */
using SQLite.Net;
using SQLite.Net.Attributes;

using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades.Quantitativo
{
    public class ClasseExposicao
    {
        /// <summary>
        /// ID is a local SQLite auto-increment key and is left out of JSON, while OID carries the
        /// server identifier.
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        [AutoIncrement]
        public int ID { get; set; }
        public int OID { get; set; }

        public string Descricao
        {
            get
            {
                // Always returns the English text, whatever language the device uses.
                return Descricao_enUS;
            }
        }
        public string Descricao_enUS { get; set; }
        public string Descricao_ptBR { get; set; }
        public string Descricao_esES { get; set; }
        public string Descricao_itIT { get; set; }
        public string Descricao_skSK { get; set; }
        public string Descricao_ruRU { get; set; }
        public string Descricao_zhHans { get; set; }
        public string Criterio_enUS { get; set; }
        public string Criterio_ptBR { get; set; }
        public string Criterio_esES { get; set; }
        public string Criterio_itIT { get; set; }
        public string Criterio_skSK { get; set; }
        public string Criterio_ruRU { get; set; }
        public string Criterio_zhHans { get; set; }
        public string CorFundo { get; set; }
        public string CorTexto { get; set; }

        public int GCRecord { get; set; }

        public string SYNC_DATE { get; set; }
    }
}
