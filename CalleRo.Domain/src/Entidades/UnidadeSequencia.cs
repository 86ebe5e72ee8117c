/*
 * Row keyed by a caller-supplied string OID with no AutoIncrement, so each OID must be set and
 * unique before insert.
 */
using SQLite.Net.Attributes;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class UnidadeSequencia
    {
        [PrimaryKey]
        public string OID { get; set; }
        public string Tipo { get; set; }
        public int Sequencia { get; set; }
        public string Message { get; set; }
        public bool Enviado { get; set; }

    }
}
