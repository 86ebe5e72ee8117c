/*
 * Records one error entry, with its Tipo, the Erro text and an Inicio to Fim span, in a SQLite
 * table under an auto-incremented key.
 */
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class LogErroSincronismo
    {
        [PrimaryKey, AutoIncrement]
        public int IDLogErroSincronismo { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public string Erro { get; set; }
        public string Tipo { get; set; }

        /// <summary>
        /// Both constructors stamp Fim with the current UTC time, while Inicio stays
        /// DateTime.MinValue until something sets it.
        /// </summary>
        public LogErroSincronismo(string Tipo)
        {
            this.Fim = DateTime.UtcNow;
            this.Tipo = Tipo;
        }

        public LogErroSincronismo()
        {
            this.Fim = DateTime.UtcNow;
        }
    }
}
