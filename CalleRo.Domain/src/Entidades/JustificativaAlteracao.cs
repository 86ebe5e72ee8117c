/*
 * Record stored in SQLite that can hold a file in Arquivo and carries a StatusRegistro enum;
 * MobileID mirrors the auto-increment key.
 */
using CalleRo.Domain.Enums;
using SQLite.Net.Attributes;
using System;

namespace CalleRo.Domain.Entidades
{
    public class JustificativaAlteracao
    {
        /// <summary>
        /// SQLite assigns this on insert; until then it is 0, and so is MobileID.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int JustificativaAlteracaoId { get; set; }

        public string Mapeamento { get; set; }

        public string Avaliacao { get; set; }

        public int Assessment { get; set; }

        public string NomeArquivo { get; set; }

        public string CaminhoArquivo { get; set; }

        public int Tipo { get; set; }

        public string Descricao { get; set; }

        /// <summary>
        /// Read-only copy of the key that follows any change to JustificativaAlteracaoId.
        /// </summary>
        public int MobileID { get { return this.JustificativaAlteracaoId; } }

        public DateTime DataHorario { get; set; }

        public byte[] Arquivo { get; set; }

        public int PosicaoEvidencia { get; set; }

        public StatusRegistro StatusRegistro { get; set; }

        public string Usuario { get; set; }

        public string ClonarEvidencias { get; set; }
    }
}
