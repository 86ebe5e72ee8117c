/*
 * Log entry row stored in SQLite; the key is generated on insert, and the other four properties
 * are plain columns.
 */
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class Log
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Tipo { get; set; }

        public string Tela { get; set; }

        public DateTime DataHora { get; set; }

        public string Mensagem { get; set; }
        
    }
}
