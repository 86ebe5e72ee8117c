using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Entidades.Sincronismo;
using System;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Sincronismo
{
    /// <summary>
    /// Objeto de retorno da API que grava a avaliação de risco
    /// </summary>
    public class SyncAvaliacaoRisco
    {
        /// <summary>
        /// Código de retorno da sincronização
        /// </summary>
        /// <value>The code status.</value>
        public int StatusCode { get; set; }

        /// <summary>
        /// Mensagem Retornada pela API de sincronização
        /// </summary>
        /// <value>The message status.</value>
        public string StatusMessage { get; set; }

        /// <summary>
        /// Usuário que está Sincronizando os dados
        /// </summary>
        /// <value>The user name.</value>
        public string Username { get; set; }

        /// <summary>
        /// Data e Hora do celular na hora do sincronismo
        /// </summary>
        /// <value>The mobile device data horario.</value>
        public DateTime DataHorarioDispositivo { get; set; }

        /// <summary>
        /// Avaliação do risco analisada
        /// </summary>
        /// <value>The avaliacao.</value>
        public Mapeamento Avaliacao { get; set; }

        /// <summary>
        /// Lista das medidas de controle da avaliação selecionada
        /// </summary>
        /// <value>The controles.</value>
        public List<MedidaControle> Controles { get; set; }

        /// <summary>
        /// Lista das alterações na avaliação selecionada
        /// </summary>
        /// <value>The justificativas.</value>
        public List<JustificativaAlteracao> Justificativas { get; set; }

        /// <summary>
        /// Lista de Permissões de acesso do usuário
        /// </summary>
        /// <value>The permissoes.</value>
        public List<Permissao> Permissoes { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalleRo.Domain.Entidades.Sincronismo.SyncAvaliacaoRisco"/> class.
        /// </summary>
        public SyncAvaliacaoRisco()
        {

            // The lists start empty, so callers can add to them without null checks. Json.NET's
            // default creation handling fills these existing instances, so prefilled items would
            // be kept alongside the ones read from JSON.
            Controles = new List<MedidaControle>();
            Justificativas = new List<JustificativaAlteracao>();
            // A blank Mapeamento, so Avaliacao is never null on a new instance. Permissoes is not
            // created and stays null unless set.
            Avaliacao = new Mapeamento();
            // Stamped in UTC at construction, not at send. Set it again if the object is kept for
            // a while before sending.
            DataHorarioDispositivo = DateTime.UtcNow;
        }
    }
}
