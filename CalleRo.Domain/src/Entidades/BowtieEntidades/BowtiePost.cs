using System;

namespace CalleRo.Domain.Entidades.BowtieEntidades
{
    public class BowtiePost
    {
        public int id { get; set; }
        public string avaliacao { get; set; }
        public int conformidade { get; set; }
        /// <summary>
        /// Tratamento is an int here but a string on Bowtie, so the value is converted when
        /// building the post.
        /// </summary>
        public int Tratamento { get; set; }

        public byte[] Evidencia1 { get; set; }
        public byte[] Evidencia2 { get; set; }
        public byte[] Evidencia3 { get; set; }

        /// <summary>
        /// Each Delete flag is separate from its Evidencia bytes, so one post can carry new bytes
        /// and a delete request for the same slot.
        /// </summary>
        public bool DeleteEvidencia1 { get; set; }
        public bool DeleteEvidencia2 { get; set; }
        public bool DeleteEvidencia3 { get; set; }

        public string Justificativa { get; set; }
        public string PlanoAcao { get; set; }

		public string localDetalhadoAvaliacao { get; set; }

		public string responsavel { get; set; }

		public DateTime dataQuando { get; set; }
		/// <summary>
		/// Define se o plano de ação é aceito ou não
		/// abrindo ou deletando o plano de ação
		/// </summary>
		/// <value><c>true</c> if cancelar acoes controle; otherwise, <c>false</c>.</value>
		public bool CancelarAcoesControle { get; set; }
    }
}
