/*
 * Stores one control measure as an SQLite row with a local auto-increment key. JsonIgnore leaves
 * the key and StatusRegistro out of JSON, while Acao is kept out of the table but still
 * serialized. It has no behavior of its own.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Enums;
using System;

namespace CalleRo.Domain.Entidades
{
    public class MedidaControle
    {
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        [JsonIgnore]
        public int MedidaControleId { get; set; }
        public int OID { get; set; }
        public int Controle { get; set; }
        public int Qualidade { get; set; }
        public int Categoria { get; set; }
        public string Avaliacao { get; set; }
        public string GCRecord { get; set; }
        public string UsuarioAlteracao { get; set; }
        public string MobileID { get; set; }
        [JsonIgnore]
        public StatusRegistro StatusRegistro { get; set; }
        public DateTime SYNC_DATE { get; set; }

        [SQLite.Net.Attributes.Ignore]
        public String Acao { get; set; }

        public MedidaControle()
        {
        }
    }
}
