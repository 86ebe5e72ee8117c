using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Entidades.Modalidades;
using CalleRo.Domain.Entidades.Sincronismo;
using CalleRo.Domain.Enums;
using CalleRo.Domain.Entidades.LOTOS;
using System;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Sincronismo
{
    /// <summary>
    /// Payload the device sends on upload. No list is created here, so every collection is null
    /// until filled. Json.NET writes such nulls as JSON null unless it is set to skip null values.
    /// </summary>
    public class SyncUpload
    {
        /// <summary>
        /// DataHorarioDispositivo and UltimoSync start at DateTime.MinValue here. SELSAVIOTarefa and
        /// SyncAvaliacaoRisco stamp the current UTC time instead, so here both dates are sent as
        /// MinValue unless the caller sets them.
        /// </summary>
        public SyncUpload()
        {

        }
        /// <summary>
        /// Data e hora do DISPOSITIVO, para gravar
        /// a data de sincronização de quem subiu,
        /// mas, nominar como DataHorario
        /// </summary>
        public DateTime DataHorarioDispositivo { get; set; }

        /// <summary>
        /// Usuário que está sincronizando
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Idioma que está usando no dispositivo
        /// </summary>
        public string Idioma { get; set; }

        /// <summary>
        /// Última data de sincronismo
        /// </summary>
        public DateTime UltimoSync { get; set; }

        /// <summary>
        /// Lista dos Mapeamentos SELSAVIO a enviar
        /// </summary>
        public List<Mapeamento> SELSAVIOAvaliacoes { get; set; }

        /// <summary>
        /// Lista das Medidas de controle do SELSAVIO a enviar
        /// </summary>
        public List<MedidaControle> SELSAVIOMedidasControle { get; set; }

        /// <summary>
        /// Lista das Justificativas SELSAVIO a enviar
        /// </summary>
        public List<JustificativaAlteracao> SELSAVIOJustificativas { get; set; }

        /// <summary>
        /// Lista das Caracterizacoes das Unidades SELSAVIO a enviar
        /// </summary>
        public List<TarefaCaracterizacao> Caracterizacoes { get; set; }

        /// <summary>
        /// Lista das Tarefas de Unidades SELSAVIO que partilham caracterizações
        /// a enviar
        /// </summary>
        public List<Unidade> Tarefas { get; set; }

        /// <summary>
        /// Lista das Avaliações WCM a enviar
        /// </summary>
        public List<WCMAssessment> WCMAssessments { get; set; }

        /// <summary>
        /// Lista das Opções Marcadas nas Variáveis WCM a enviar
        /// </summary>
        public List<WCMVariavelAssessment> WCMOpcoes { get; set; }

        /// <summary>
        /// Lista dos Controles dos Assessment de WCM a enviar
        /// </summary>
        public List<ControleTarefaAssessment> WCMControlesTarefa { get; set; }

        /// <summary>
        /// Lista das Tarefas WCM a enviar
        /// </summary>
        public List<TarefaWCM> WCMTarefas { get; set; }

        /// <summary>
        /// Lista das Justificativas WCM a enviar
        /// </summary>
        public List<JustificativaAlteracao> WCMJustificativas { get; set; }

        /// <summary>
        /// Lista dos Mapas LOTO enviar
        /// </summary>
        public List<LOTO> LOTOs { get; set; }

        /// <summary>
        /// Lista dos bloqueios dos LOTOs a enviar
        /// </summary>
        public List<BloqueioLOTO> LOTOBloqueios { get; set; }

        /// <summary>
        /// Conjunto de detalhes a enviar para ressincronizar
        /// na próxima requisição
        /// </summary>
        public string Detalhes { get; set; }

        /// <summary>
        /// Lista de atualizacao da ordem das Tarefas do cliente
        /// </summary>
        public List<UnidadeSequencia> SequenciasUnidades { get; set; }
    }
}
