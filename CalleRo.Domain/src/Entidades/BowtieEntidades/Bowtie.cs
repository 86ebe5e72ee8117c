 /*
  * Represents one bowtie control task for a unit: its occurrence, control, recurrence type, dates,
  * assessment result, action plan, responsible person and up to three evidence references. The
  * only derived value is Icone, which maps the integer conformidade to an image file name through
  * DefinirIcone.
  */
 using System;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace CalleRo.Domain.Entidades.BowtieEntidades
{
    public class Bowtie
    {
        #region Propriedades
        public int id { get; set; }
        public string bowtie { get; set; }
        public string unidade { get; set; }
        public string tipoOcorrencia { get; set; }
        public string ocorrencia { get; set; }
        public string controle { get; set; }
        public string tipoRecorrencia { get; set; }
        public DateTime data { get; set; }
        public DateTime dataQuando { get; set; }
		 
		public string tarefa { get; set; }
		public int conformidade { get; set; }		
		public string tratamento { get; set; }
		public string avaliacao { get; set; }		
		public string PlanoAcao { get; set; }		
		public bool concluida { get; set; }
		public string responsavel { get; set; }
		public string Justificativa { get; set; }
		public string localDetalhadoAvaliacao { get; set; }
		public string Evidencia1 { get; set; }
		public string Evidencia2 { get; set; }
		public string Evidencia3 { get; set; }
        #endregion

        #region Propriedades Calculadas
        /// <summary>
        /// Retorna o icone apropriado para a conformidade do evento
        /// </summary>
		public string Icone
        {
            get
            {
                // Nothing is cached, so the icon is worked out again from conformidade on every
                // read and always follows its current value.
                return DefinirIcone();
            }
        }
        #endregion

        #region Construtores
        public Bowtie()
        {
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Maps conformidade to an icon: 0 gives the conforming check, 1 the check with
        /// restrictions and 2 the non-conforming check.
        /// </summary>
        private string DefinirIcone()
        {
            // conforme-indexsource="0"
            // com pendência-indexsource="1"
            // não conforme-indexsource="2"
            // opções sem resposta-nexsource="3"
            if (this.conformidade == 0)
                return "bt_checkconforme.png";
			if (this.conformidade == 1)
				return "bt_checkcomrestricoes.png";
            if (this.conformidade == 2)
                return "bt_checknaoconforme.png";
            // Any other value, such as 3 or a negative number, falls back to the grey unchecked
            // icon.
            return "bt_uncheckgray.png";
        }
        #endregion
    }
}
