/*
 * Stores exceptions as "Erro" entries through LogRepository and builds one text of those entries,
 * which GetDadosParaEnvio sends as Detalhes. DeletarLogs passes cleanup to the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.Domain.Entidades;

namespace CalleRo.PCL.Auxiliar
{
	public static class LogAuxiliar
	{
		public static void InserirErro(Exception Erro, string NomePagina)
		{
			Log LogExc = new Log();
			LogExc.DataHora = DateTime.Now.ToUniversalTime();
			LogExc.Tela = NomePagina;
            LogExc.Tipo = "Erro";
			// Builds "message - Inner: inner message - Stack: trace". A 250-character trace is cut
			// to its first 100 characters; a shorter, empty or null trace is kept as is.
			LogExc.Mensagem = string.Format("{0} - Inner: {1} - Stack: {2}", Erro.Message, Erro.InnerException != null ? Erro.InnerException.Message : "",
			                                !string.IsNullOrEmpty(Erro.StackTrace) && Erro.StackTrace.Length > 100 ? Erro.StackTrace.Substring(0, 100) : Erro.StackTrace);

			LogRepository.Insert(LogExc);
		}	

		public static string RetornarDetalhesParaUpload()
		{
            try
            {
                // The highest ID is read first, and only "Erro" entries up to it are included.
                // Each entry is date, screen and message run together with a trailing space. Any
                // failure returns an empty string.
                int MaiorID = LogRepository.GetMaiorID();
                List<Log> logs = LogRepository.GetAll().Where(x => x.ID <= MaiorID && x.Tipo == "Erro").ToList();
                string retorno = string.Empty;

                foreach (Log item in logs)
                {
                    retorno = retorno + item.DataHora.ToString() + item.Tela + item.Mensagem + " ";
                }

                return retorno;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
		}

        public static void DeletarLogs()
        {
            LogRepository.DeletarLogsPassados();
        }
	}
}
