/*
 * Wraps one task sync exchange: status, username, device time, the task as a Unidade, its
 * characterization and the user's permissions. The constructor creates empty task and
 * characterization objects, while Permissoes stays null.
 */
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.Domain.Entidades.Modalidades;
using System;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Sincronismo
{
    public class SELSAVIOTarefa
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public string Username { get; set; }
        public DateTime DataHorarioDispositivo { get; set; }
        public Unidade Tarefa { get; set; }
        public TarefaCaracterizacao Caracterizacao { get; set; }
        public List<Permissao> Permissoes { get; set; }

       
        public SELSAVIOTarefa()
        {
            Tarefa = new Unidade();
            Caracterizacao = new TarefaCaracterizacao();
            // DateTime.UtcNow is already in UTC, so ToUniversalTime leaves the value unchanged.
            DataHorarioDispositivo = DateTime.UtcNow.ToUniversalTime();
        }

    }
}
