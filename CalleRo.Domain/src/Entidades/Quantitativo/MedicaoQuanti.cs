/*
 * Stores one quantitative measurement with its group, condition, tasks, date, value and ranges.
 * The local auto-increment ID is left out of JSON, and OID carries the server identifier.
 */
using System;
using SQLite.Net;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CalleRo.Domain.Entidades.Quantitativo
{
    public class MedicaoQuanti
    {
        [PrimaryKey]
        [JsonIgnore]
        [AutoIncrement]
        public int ID { get; set; }
        public int OID { get; set; }
        public string Grupo { get; set; }
        public int Condicao { get; set; }
        public string Tarefas { get; set; }
        public DateTime DataMedicao { get; set; }
        public double Valor { get; set; }
        public string Faixas { get; set; }
    }
}
