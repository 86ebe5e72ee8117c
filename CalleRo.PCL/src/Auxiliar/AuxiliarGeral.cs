using System.Collections.Generic;
using System.Linq;
using System;
using Xamarin.Forms;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Banco.Repositorios.Generico;
using CalleRo.Domain;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.GenericaModalidade;
using CalleRo.PCL.Dependency;
using Plugin.DeviceInfo;

namespace CalleRo.PCL.Auxiliar
{
	/// <summary>
	/// Classe Auxiliar.
	/// </summary>
    public static class AuxiliarGeral
    {
		/// <summary>
		/// Returns the screens whose create, edit, delete or navigate flags differ between the
		/// logged-in user's permissions and the new list, and those the new list no longer has.
		/// A null list means no change.
		/// </summary>
		public static List<string> VerificarAlteracaoPermissoes(List<Permissao> PermissoesNovas)
		{
			List<string> TelasParaRemover = new List<string>();

			if (PermissoesNovas == null)
				return TelasParaRemover;

			foreach (Permissao item in App.UsuarioLogado.Permissoes)
			{
				try
				{
					//Essa parte busca as permissoes que existem no sync do sistema e compara com as que estao no aplicativo, algo que 
					//seria desnecessario caso todos dessem logoff, mas aparentemente existe algo que permite que ninguem saia do sistema
					//entao assim eu verifico se existe alteração.
					Permissao permissaoNova = PermissoesNovas.Where(x => x.Tela == item.Tela).FirstOrDefault();

					if (permissaoNova == null || item.Criar != permissaoNova.Criar || item.Editar != permissaoNova.Editar || item.Excluir != permissaoNova.Excluir || item.Navegar != permissaoNova.Navegar)
						TelasParaRemover.Add(item.Tela);
				}
				catch (Exception ex) { }
			}
			return TelasParaRemover;
		}

		/// <summary>
		/// Método que retorna informações sobre o aparelho onde o app está instalado
		/// </summary>
		public static string RetornarSistemaOperacional()
		{
			try
			{
                // Placeholder {4} is never used, so the device Id passed as argument 4 does not
                // appear in the text; the sync log fills {5}.
                return string.Format("<b>Plataforma:</b> {0},<br/><b>Nome do aparelho:</b> {1}"
                    + ",<br/><b>Versão do sistema operacional:</b> {2}"
                    + ",<br/><b>Versão do aplicativo instalado:</b> {3}"
                    + ",<br/><b>Ultimas Sincronizações:</b><br/><br/>{5}",
                    CrossDeviceInfo.Current.Platform, CrossDeviceInfo.Current.Model, CrossDeviceInfo.Current.Version,
                    CrossDeviceInfo.Current.AppVersion, CrossDeviceInfo.Current.Id, RetornarUltimasSincronizacoes());
			}
			catch (Exception ex)
			{
				return "Erro ao Tentar Trazer Sistema Operacional: " + ex.Message + " ";
			}
		}

        /// <summary>
        /// Builds an HTML list of the stored sync error logs, one entry per log, each ending in two
        /// line breaks.
        /// </summary>
        public static string RetornarUltimasSincronizacoes()
        {
            List<LogErroSincronismo> list = LogErroSincronismoRepository.RetornarLogErroSincronismo();

            string retorno = "";
            // With no logs, a fixed message is returned instead of an empty string.
            if (list.Count() <= 0)
                return " Não existem erros de sincronismo";

            foreach (LogErroSincronismo item in list)
            {
                retorno = retorno + " Inicio: " + item.Inicio.ToString() + ".    Fim: " + item.Fim.ToString() + ".    Mensagem: " + item.Erro
                    + ".    Tipo do sincronismo: " + item.Tipo + ".<br/><br/>";
            }

            return retorno;
        }

        /// <summary>
        /// Método que insere o log no banco
        /// </summary>
        public static void SalvarLogErroBanco(string Mensagem, DateTime DataInicio, string Tipo)
        {
            
            // Only the start time is set here; Fim stays at its default value in the stored log.
            LogErroSincronismoRepository.Insert(new LogErroSincronismo { Inicio = DataInicio, Erro = Mensagem, Tipo = Tipo });
        }


		/// <summary>
		/// Método que salva no disco a data do ultimo sincronismo
		/// </summary>
		public static void SalvarDataUltimaSync(DateTime Data)
		{
			//salva no disco a data
			DependencyService.Get<IDisco>().SalvarDisco(Data, "UltimaSync");
		}

		/// <summary>
		/// Método que gera o objeto do Sync
		/// </summary>
		public static Domain.Entidades.Sincronismo.SyncUpload GetDadosParaEnvio()
		{
			try
			{
                // UltimoSync is moved back two minutes, so records changed just before the last
                // sync fall inside the next upload window. For example, a last sync at 10:00 sends
                // 09:58.
                Domain.Entidades.Sincronismo.SyncUpload sync = new Domain.Entidades.Sincronismo.SyncUpload
				{
                    DataHorarioDispositivo = DateTime.UtcNow,
					Username = App.UsuarioLogado.UserName,
					Idioma = App.UsuarioLogado.Idioma,
					UltimoSync = App.UltimaSync.AddMinutes(-2),
                    SELSAVIOAvaliacoes = MapeamentoRepository.GetMapeamentoForPost(),
                    SELSAVIOMedidasControle = MedidaControleRepository.GetMedidaControleForPost(),
                    SELSAVIOJustificativas = JustificativaAlteracaoRepository.GetJustificativasForPost(),
                    Caracterizacoes = TarefaCaracterizacaoRepository.GetNovosRegistros(),
                    Tarefas = UnidadeRepository.GetTarefaForPost(),

                    WCMAssessments = WCMRepository.GetWCMAssessmentForPost(),
                    WCMOpcoes = WCMRepository.GetWCMVariavelAssessmentForPost(),
                    WCMControlesTarefa = WCMRepository.GetControleTarefaWCMForPost(),
                    WCMTarefas = WCMRepository.GetTarefaWCMForPost(),

                    Detalhes = LogAuxiliar.RetornarDetalhesParaUpload(),

					LOTOs = Banco.Repositorios.LOTOQuerys.LOTORepository.RetornarLOTOsEnvio(),
					LOTOBloqueios = Banco.Repositorios.LOTOQuerys.LOTOBloqueioRepository.RetornarLOTOsBloqueioEnvio(),
                    SequenciasUnidades = UnidadeSequenciaRepository.RetornarUnidadeSequenciaEnvio(),
				};
                // Each empty list becomes null, so the payload omits it and
                // VerificarDadosPendentesParaEnvio can test for null alone. These checks throw if
                // a repository returns null.
                if(sync.SELSAVIOAvaliacoes.Count <= 0)
                    sync.SELSAVIOAvaliacoes = null;

                if (sync.SELSAVIOMedidasControle.Count <= 0)
                    sync.SELSAVIOMedidasControle= null;

                if (sync.SELSAVIOJustificativas.Count <= 0)
                    sync.SELSAVIOJustificativas = null;

                if (sync.Caracterizacoes.Count <= 0)
                    sync.Caracterizacoes= null;

                if (sync.Tarefas.Count <= 0)
                    sync.Tarefas= null;

                if (sync.WCMAssessments.Count <= 0)
                    sync.WCMAssessments = null;

                if (sync.WCMOpcoes.Count <= 0)
                   sync.WCMOpcoes = null;

                if (sync.WCMControlesTarefa.Count <= 0)
                   sync.WCMControlesTarefa = null;

                if (sync.WCMTarefas.Count <= 0)
                    sync.WCMTarefas = null;

                if (sync.LOTOs.Count <= 0)
                    sync.LOTOs = null;

                if (sync.LOTOBloqueios.Count <= 0)
                    sync.LOTOBloqueios = null;

                if (sync.SequenciasUnidades.Count <= 0)
                    sync.SequenciasUnidades = null;

				return sync;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

        /// <summary>
        /// Método que checa se existe diferença entre os itens feitos(novos/alterados) e o que foi carregado pelo sync
        /// </summary>
        public static bool VerificarDadosPendentesParaEnvio()
        {
            // This builds the whole upload payload just to test it, so every repository query runs
            // on each call.
            var syncEnvio = GetDadosParaEnvio();

            // Detalhes is not checked, so pending details alone do not count as pending here.
            if (syncEnvio.Caracterizacoes == null && syncEnvio.SELSAVIOAvaliacoes == null && syncEnvio.SELSAVIOJustificativas == null
                && syncEnvio.SELSAVIOMedidasControle == null && syncEnvio.Tarefas == null && syncEnvio.WCMAssessments == null
                && syncEnvio.WCMControlesTarefa == null && syncEnvio.WCMOpcoes == null && syncEnvio.WCMTarefas == null
                && syncEnvio.LOTOs == null && syncEnvio.LOTOBloqueios == null && syncEnvio.SequenciasUnidades == null)
                return false;
            else
                return true;
        }

		/// <summary>
		/// Builds the HTML body of an error report with the user name, the problem and the device
		/// and sync details.
		/// </summary>
		public static string RetornarTextoParaEnvio(string Exception)
		{
			return "<b>Nome:</b> " + App.UsuarioLogado.UserName + "<br/><b>Telefone: nao informado</b> <br/><b><u>Problema ocorrido:</u></b> "
				+ Exception + "<br/>" + RetornarSistemaOperacional().Replace("\r\n", "<br/>");
		}

        /// <summary>
        /// Same as the overload above, with the stack trace added in its own div.
        /// </summary>
        public static string RetornarTextoParaEnvio(string Exception, string Stack)
        {
            return "<b>Nome:</b> " + App.UsuarioLogado.UserName + "<br/><b>Telefone: nao informado</b> <br/><b><u>Problema ocorrido:</u></b> "
                + Exception + "<div><br/><b><u>Stack Trace:</u></b> " + Stack + "</div><br/>" + RetornarSistemaOperacional().Replace("\r\n", "<br/>");
        }

        /// Método que retorna a primeira data a partir do Dia abaixo da data de Atual, por exemplo:
        /// se Atual for sexta feira dia 03/06 e o parametro Dia for DayOfWeek.Monday o metodo retorna 30/05
        public static DateTime RetornarSemana(DateTime Atual, DayOfWeek Dia)
        {
            // This steps back one day at a time, at most six times. When Atual already falls on
            // Dia, it is returned unchanged.
            while (Atual.DayOfWeek != Dia)
            {
                Atual = Atual.AddDays(-1);
            }
            return Atual;
        }
    }
}
