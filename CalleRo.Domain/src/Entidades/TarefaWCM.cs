/*
 * Holds a Tarefa with its risk totals, PercentualMelhoria, plan text and a Registro status, from
 * which IconeStatus derives an icon file name.
 */
using Newtonsoft.Json;
using CalleRo.Domain.Enums;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class TarefaWCM
    {
        /// <summary>
        /// Local SQLite key, omitted from JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int IDTarefaWCM { get; set; }
        public string Tarefa { get; set; }
        public string DescricaoMedidasControle { get; set; }
        public int RiscoTotalAntes { get; set; }
        public int RiscoTotalDepois { get; set; }
        /// <summary>
        /// Stored as given; nothing in this class computes it from the risk totals.
        /// </summary>
        public double PercentualMelhoria { get; set; }
        public int MaiorRiscoAntes { get; set; }
        public int MaiorRiscoDepois { get; set; }
        public String PlanoAcao { get; set; }
        public String ReferenciaRiscoLegal { get; set; }
        public StatusRegistro Registro
        {
            get;
            set;
        }
        public String MobileID { get; set; }
        public String UsuarioAlteracao { get; set; }
        public DateTime SYNC_DATE { get; set; }

        /// <summary>
        /// Only Motivo is a column. The MotivoPrediction object is excluded from the table and
        /// starts null.
        /// </summary>
        public int Motivo { get; set; }
        public int SequenciaExibicao { get; set; }
        [Ignore]
        public MotivoPrediction MotivoPrediction { get; set; }
        public String Acao { get; set; }

        public string IconeStatus
        { 
            // Maps NovoOuAtualizado, Enviado and Processado to their icon files. Any other
            // Registro value returns an empty string, so callers get no icon rather than null.
            get 
            {
                string icone = "";
                switch (Registro)
                {
                    case StatusRegistro.NovoOuAtualizado:
                        icone = "novoregistro.png";
                        break;
                    case StatusRegistro.Enviado:
                        icone = "send.png";
                        break;
                    case StatusRegistro.Processado:
                        icone = "processed.png";
                        break;
                    default:
                        return "";
                }
                return icone;
            }
        }     
    }
}
