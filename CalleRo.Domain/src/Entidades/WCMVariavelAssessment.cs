/*
 * Links an Opcao number to an Assessment string, with Antes and Depois flags and a Registro
 * status, under a local AutoIncrement key omitted from JSON.
 */
using SQLite.Net.Attributes;
using System;
using Newtonsoft.Json;
using CalleRo.Domain.Enums;

namespace CalleRo.Domain.Entidades
{
    public class WCMVariavelAssessment
    {
       public WCMVariavelAssessment()
        {}
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int OIDOpcao { get; set; }
        public int OID { get; set; }
        public int Opcao { get; set; }
        public String Assessment { get; set; }
        public String MobileID { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public String Acao { get; set; }
        public bool Antes { get; set; }
        public bool Depois { get; set; }
        public StatusRegistro Registro { get; set; }

        /// <summary>
        /// Both navigation objects are kept in memory only and start null.
        /// </summary>
        [Ignore, JsonIgnore]
        public OpcaoVariavelRisco OpcaoVariavelRisco { get; set; }

        [Ignore, JsonIgnore]
        public WCMAssessment WCMAssessment { get; set; }


    }
}
