/*
 * Links a task, given as the string Tarefa, to an integer control with before and after flags,
 * plus a mobile identifier, a sync timestamp, an action string and a StatusRegistro value. Rows
 * are stored under a generated local key that JSON output leaves out.
 */
using System;
using CalleRo.Domain.Enums;
using SQLite.Net.Attributes;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades
{
    public class ControleTarefaAssessment
    {
        public ControleTarefaAssessment()
        {

        }

        [PrimaryKey, JsonIgnore, AutoIncrement]

        public int IDControleTarefaAssessment { get; set; }

        public int OID { get; set; }

        public string Tarefa { get; set; }

        public int Controle { get; set; }

        public bool Antes { get; set; }

        public bool Depois { get; set; }

        public string MobileID { get; set; }

        public DateTime SYNC_DATE { get; set; }

        public string Acao { get; set; }

        public StatusRegistro Registro { get; set; }

    }
}
