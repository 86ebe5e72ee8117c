/*
 * Holds one LOTO map for a machine: process, hierarchy, status, code, revision, issue and validity
 * dates, notes, sync fields and an optional uploaded overall photo.
 */
using System;
using Newtonsoft.Json;

namespace CalleRo.Domain.Entidades.LOTOS
{
    public class LOTO
    {
        /// <summary>
        /// A new map has Data and DataEmissao set to the local current time, Status set to OK and
        /// StatusRegistro set to NovoOuAtualizado, so it counts as new or changed from the moment
        /// it is created. Validade stays at DateTime.MinValue until it is assigned.
        /// </summary>
        public LOTO()
        {
            Data = DateTime.Now;
            DataEmissao = DateTime.Now;
            StatusRegistro = Enums.StatusRegistro.NovoOuAtualizado;
            Status = Enums.StatusLOTO.OK;
        }
        public int OID { get; set; }
        public int Maquina { get; set; }
        public string MaquinaDescricao { get; set; }
        public int OIDProcesso { get; set; }
        public string Processo { get; set; }
        public string Hierarquia { get; set; }
        public Enums.StatusLOTO Status { get; set; }
        public string URLFotoGeral { get; set; }
        public string Codigo { get; set; }
        public DateTime Data { get; set; }
        public string Revisao { get; set; }
        public DateTime DataEmissao { get; set; }
        public string RegistroDocumento { get; set; }
        public string UsuarioEmissao { get; set; }
        public DateTime Validade { get; set; }
        public int Impresso { get; set; }
        public string Observacoes { get; set; }
        public string MobileID { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public string Acao { get; set; }
        public byte[] UploadFotoGeral { get; set; }
        public Enums.StatusRegistro StatusRegistro { get; set; }
        public bool Renovado { get; set; }
    }
}
