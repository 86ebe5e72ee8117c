using System;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.LOTOS
{
    /// <summary>
    /// Classe de retorno da API de sincronismo do
    /// LOTO referente a sincronizção individual do mapa de controle
    /// </summary>
    public class MapaLOTO
    {
        /// <summary>
        /// Código do status de retorno da API
        /// </summary>
        /// <value>The status code.</value>
        public int StatusCode { get; set; }

        /// <summary>
        /// Mensagem de retorno da API
        /// </summary>
        /// <value>The status message.</value>
        public string StatusMessage { get; set; }

        /// <summary>
        /// Usuário que está sincronizando
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; set; }

        /// <summary>
        /// Data e Hora do dispositivo
        /// </summary>
        /// <value>The data horario dispositivo.</value>
        public DateTime DataHorarioDispositivo { get; set; }

        /// <summary>
        /// Mapa do LOTO sincronizado
        /// </summary>
        /// <value>The loto.</value>
        public LOTO LOTO { get; set; }

        /// <summary>
        /// Lista de bloqueios do LOTO analisado
        /// </summary>
        /// <value>The bloqueios.</value>
        public List<BloqueioLOTO> Bloqueios { get; set; }

    }
}
