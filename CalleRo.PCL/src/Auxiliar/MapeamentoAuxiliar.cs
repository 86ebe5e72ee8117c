/*
 * Helpers for hazard mappings that decide whether exposure is rated qualitatively or from a stored
 * quantitative measurement. They also build the probability and severity variable lists, whose
 * OIDVariavel codes match the option lookups in RetornarOpcoesVariavelAvaliacao, check a mapping
 * before saving, and classify evidence files by extension. RetornarConfigQuanti feeds
 * RetornarListaProbabilidade. The list builders and VerificarRegistroErros read which evaluation
 * variables are enabled from the first control configuration. The validation methods return true
 * when something is wrong or missing.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.NotMapped;
using CalleRo.Domain.Entidades.Quantitativo;
using CalleRo.Domain.Enums;
using CalleRo.PCL.Banco.Repositorios;
using CalleRo.PCL.Langs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CalleRo.PCL.Auxiliar
{
	public static class MapeamentoAuxiliar
	{
		/// <summary>
		/// Returns a dictionary with keys QUALIQUANTI ("Quanti" or "Quali"), MENSAGEMTIPO,
		/// VALORMEDIDO and CLASSE for the task and hazardous condition, or null if anything throws;
		/// RetornarListaProbabilidade treats null like the qualitative case.
		/// </summary>
		public static Dictionary<string, object> RetornarConfigQuanti(string Tarefa, int CondicaoPerigosa)
		{
			try
			{
				var MedicaoQuanti = Banco.Repositorios.Quantitativo.MedicaoQuantiRepository.GetByTarefaCondicao(Tarefa, CondicaoPerigosa);
				ClasseExposicao ClasseExposicao_ = null;

				var PossuiParametro = MedicaoQuanti != null;

				var MedicaoConfigurada = false;
				if (MedicaoQuanti != null)
				{
					// Faixas holds ranges separated by '#', each written as "min;max;classId", and
					// missing parts default to 0. Example: with "0;10;1#10.01;20;2" and Valor 15,
					// the first range fails and the second matches, so class 2 is loaded.
					var Faixas = MedicaoQuanti.Faixas.Split('#').ToList();

					for (var i = 0; i < Faixas.Count; i++)
					{
						var F = Faixas[i].Split(';').ToList();

						//Retorna o valor do Mínimo
						var Min = F.Count() > 0 ? ConverterDouble(F[0]) : 0;

						//Retorna o valor do Máximo
						var Max = F.Count() > 1 ? ConverterDouble(F[1]) : 0;

						//Retorna a classe de exposição
						var ClasseExposicao = F.Count() > 2 ? Convert.ToInt32(F[2]) : 0;

						// Bounds are inclusive and the first matching range wins, so overlapping
						// ranges resolve in stored order.
						if (MedicaoQuanti.Valor >= Min && MedicaoQuanti.Valor <= Max)
						{
							MedicaoConfigurada = true;

							//Buscar Classe de Exposição
							ClasseExposicao_ = Banco.Repositorios.Quantitativo.ClasseExposicaoRepository.GetByOID(ClasseExposicao);
							break;
						}
					}
				}

				// Quanti is chosen only when the logged user's config enables it, the task has a
				// measurement, and its value fell inside some range; otherwise the result is
				// Quali.
				var QualiQuanti = App.UsuarioLogado.Config.QuantiHabilitado && PossuiParametro && MedicaoConfigurada ? "Quanti" : "Quali";
				// The message follows the same order of checks and is empty when quantitative mode
				// is disabled.
				var Mensagem = !App.UsuarioLogado.Config.QuantiHabilitado ? "" : !PossuiParametro ? "Tarefa não pertence a um 'Grupo de Exposição'" : !MedicaoConfigurada ? "Não existe medição vigente para condição perigosa" : ("Medição de " + MedicaoQuanti.Valor + " em " + MedicaoQuanti.DataMedicao.ToString("dd/MM/yyyy") + " - Grupo de exposição " + MedicaoQuanti.Grupo + ".");

				var Config = new Dictionary<string, object>();
				Config.Add("QUALIQUANTI", QualiQuanti);
				Config.Add("MENSAGEMTIPO", Mensagem);
				// The measured value is reported whenever quantitative mode is on and a
				// measurement exists, even if no range matched; otherwise it is 0.
				Config.Add("VALORMEDIDO", App.UsuarioLogado.Config.QuantiHabilitado && PossuiParametro ? MedicaoQuanti.Valor : 0);
				Config.Add("CLASSE", ClasseExposicao_);

				return Config;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static double ConverterDouble(string value)
		{
			try
			{
				return double.Parse(value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo);
			}
			catch (Exception)
			{
				return Convert.ToDouble(value);
			}
		}

		/// <summary>
		/// Builds the probability variables enabled in configuration, in the fixed order exposure,
		/// exposed people, hazard awareness. Each entry carries the chosen option's description and
		/// colours. When nothing is chosen it shows "..." with a white background and black text.
		/// </summary>
		public static List<VariavelOpcaoAvaliacao> RetornarListaProbabilidade(Mapeamento MapeamentoAtual)
		{
			var Config = RetornarConfigQuanti(MapeamentoAtual.Unidade, MapeamentoAtual.CondicaoPerigosa);
			// FirstOrDefault is dereferenced directly, so at least one control configuration must
			// exist.
			var VariaveisAvaliacao = VariaveisRepository.GetById(ConfiguracaoControleRepository.GetControles().FirstOrDefault().VariaveisId);

			#region Variáveis de Avaliação
			List<VariavelOpcaoAvaliacao> Opcoes = new List<VariavelOpcaoAvaliacao>();

			if (VariaveisAvaliacao.Exposicao)
			{
				// Exposure uses the selectable time-of-exposure variable (code 3) unless the
				// mapping has a TipoExposicao and the quantitative config produced a class.
				if (MapeamentoAtual.TipoExposicao == 0 || Config == null || Config["QUALIQUANTI"].ToString() == "Quali" || Config["CLASSE"] == null)
				{
					TemposExposicao ExpoSelecionada = TemposExposicaoRepository.GetByOID(MapeamentoAtual != null ? MapeamentoAtual.TempoExposicao : 0);

					Opcoes.Add(new VariavelOpcaoAvaliacao
					{
						SelecaoPermitida = true,
						VariavelDescricao = LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna26"),
						OpcaoDescricao = MapeamentoAtual != null && MapeamentoAtual.TempoExposicao > 0 ? ExpoSelecionada.Descricao : "...",
						OIDVariavel = 3,
						OIDOpcao = MapeamentoAtual != null ? MapeamentoAtual.TempoExposicao : 0,
						CorFundo = ExpoSelecionada != null ? ExpoSelecionada.CorFundo : "#FFFFFF",
						CorTexto = ExpoSelecionada != null ? ExpoSelecionada.CorTexto : "#000000"
					});
				}
				else
				{
					// The quantitative class is shown read-only under code 100, for which
					// RetornarOpcoesVariavelAvaliacao has no list, together with the explanatory
					// message.
					ClasseExposicao ExpoQuanti = Config["CLASSE"] as ClasseExposicao;

					Opcoes.Add(new VariavelOpcaoAvaliacao
					{
						SelecaoPermitida = false,
						Mensagem = Config["MENSAGEMTIPO"] != null ? Config["MENSAGEMTIPO"].ToString() : "",
						VariavelDescricao = "Classe Exposição",
						OpcaoDescricao = ExpoQuanti != null ? ExpoQuanti.Descricao : "...",
						OIDVariavel = 100,
						OIDOpcao = ExpoQuanti != null ? ExpoQuanti.OID : 0,
						CorFundo = ExpoQuanti != null ? ExpoQuanti.CorFundo : "#FFFFFF",
						CorTexto = ExpoQuanti != null ? ExpoQuanti.CorTexto : "#000000"
					});
				}
			}

			if (VariaveisAvaliacao.PessoaExposta)
			{
				PessoasExposta PessoasExpostaSelecionada = PessoasExpostaRepository.GetById(MapeamentoAtual.PessoaExposta);
				Opcoes.Add(new VariavelOpcaoAvaliacao
				{
					VariavelDescricao = LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna28"),
					OpcaoDescricao = MapeamentoAtual != null && MapeamentoAtual.PessoaExposta > 0 ? PessoasExpostaSelecionada.Descricao : "...",
					OIDVariavel = 4,
					OIDOpcao = MapeamentoAtual != null ? MapeamentoAtual.PessoaExposta : 0,
					CorFundo = PessoasExpostaSelecionada != null ? PessoasExpostaSelecionada.CorFundo : "#FFFFFF",
					CorTexto = PessoasExpostaSelecionada != null ? PessoasExpostaSelecionada.CorTexto : "#000000"
				});
			}

			if (VariaveisAvaliacao.ConscienciaPerigo)
			{
				ConscienciasPerigo ConsciPerigoSelecionada = ConscienciaPerigoRepository.GetById(MapeamentoAtual.ConscienciaPerigo);
				Opcoes.Add(new VariavelOpcaoAvaliacao
				{
					VariavelDescricao = LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna27"),
					OpcaoDescricao = MapeamentoAtual != null && MapeamentoAtual.ConscienciaPerigo > 0 ? ConsciPerigoSelecionada.Descricao : "...",
					OIDVariavel = 5,
					OIDOpcao = MapeamentoAtual != null ? MapeamentoAtual.ConscienciaPerigo : 0,
					CorFundo = ConsciPerigoSelecionada != null ? ConsciPerigoSelecionada.CorFundo : "#FFFFFF",
					CorTexto = ConsciPerigoSelecionada != null ? ConsciPerigoSelecionada.CorTexto : "#000000"
				});
			}
			#endregion

			return Opcoes;
		}

		/// <summary>
		/// Builds the severity variables enabled in configuration: scope (code 1), then consequence
		/// (code 2), with the same "..." and colour defaults as the probability list.
		/// </summary>
		public static List<VariavelOpcaoAvaliacao> RetornarListaSeveridade(Mapeamento MapeamentoAtual)
		{
			var VariaveisAvaliacao = VariaveisRepository.GetById(ConfiguracaoControleRepository.GetControles().FirstOrDefault().VariaveisId);

			List<VariavelOpcaoAvaliacao> Opcoes = new List<VariavelOpcaoAvaliacao>();
			if (VariaveisAvaliacao.Abrangencia)
			{
				Abrangencia AbrangenciaSelecionada = AbrangenciaRepository.GetById(MapeamentoAtual.Abrangencia);
				Opcoes.Add(new VariavelOpcaoAvaliacao
				{
					VariavelDescricao = LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna38"),
					OpcaoDescricao = MapeamentoAtual != null && MapeamentoAtual.Abrangencia > 0 ? AbrangenciaSelecionada.Descricao : "...",
					OIDVariavel = 1,
					OIDOpcao = MapeamentoAtual != null ? MapeamentoAtual.Abrangencia : 0,
					CorFundo = AbrangenciaSelecionada != null ? AbrangenciaSelecionada.CorFundo : "#FFFFFF",
					CorTexto = AbrangenciaSelecionada != null ? AbrangenciaSelecionada.CorTexto : "#000000"
				});
			}
			if (VariaveisAvaliacao.Consequencia)
			{
				Consequencia Consequenciaus = ConsequenciaRepository.GetById(MapeamentoAtual.Consequencia);
				Opcoes.Add(new VariavelOpcaoAvaliacao
				{
					VariavelDescricao = LangHelperPCL.GetText("tblhead_ListaMapeamento_TituloColuna37"),
					OpcaoDescricao = MapeamentoAtual != null && MapeamentoAtual.Consequencia > 0 ? Consequenciaus.Descricao : "...",
					OIDVariavel = 2,
					OIDOpcao = MapeamentoAtual != null ? MapeamentoAtual.Consequencia : 0,
					CorFundo = Consequenciaus != null ? Consequenciaus.CorFundo : "#FFFFFF",
					CorTexto = Consequenciaus != null ? Consequenciaus.CorTexto : "#000000"
				});
			}
			return Opcoes;
		}

		/// <summary>
		/// Maps a variable code from the lists above to every option of that variable; codes 1 to 5
		/// are handled, and any other code, including 100, yields null.
		/// </summary>
		public static object RetornarOpcoesVariavelAvaliacao(int IDVariavel)
		{
			if (IDVariavel == 1)
			{
				return AbrangenciaRepository.Get();
			}
			else if (IDVariavel == 2)
			{
				return ConsequenciaRepository.Get();
			}
			else if (IDVariavel == 3)
			{
				return TemposExposicaoRepository.Get();
			}
			else if (IDVariavel == 4)
			{
				return PessoasExpostaRepository.Get();
			}
			else if (IDVariavel == 5)
			{
				return ConscienciaPerigoRepository.Get();
			}

			return null;
		}

		/// <summary>
		/// Returns true at the first missing or invalid field and false when the mapping can be
		/// saved. Enabled evaluation variables must be nonzero, the fixed fields must be filled,
		/// and Incidencia must lie between 0 and 2 inclusive.
		/// </summary>
		public static bool VerificarRegistroErros(MapeamentoSalvar M)
		{
			var variaveisHabilitadas = VariaveisRepository.GetById(ConfiguracaoControleRepository.GetControles().FirstOrDefault().VariaveisId);
			if (M == null || M.Mapeamento == null)
			{
				return true;
			}
			if (variaveisHabilitadas.Abrangencia && M.Mapeamento.Abrangencia == 0)
			{
				return true;
			}
			if (variaveisHabilitadas.ConscienciaPerigo && M.Mapeamento.ConscienciaPerigo == 0)
			{
				return true;
			}
			if (variaveisHabilitadas.Consequencia && M.Mapeamento.Consequencia == 0)
			{
				return true;
			}
			// Exposure counts as filled if either TempoExposicao or TipoExposicao is nonzero,
			// matching RetornarListaProbabilidade, where a nonzero TipoExposicao can replace the
			// time choice with a quantitative class.
			if (variaveisHabilitadas.Exposicao && M.Mapeamento.TempoExposicao == 0 && M.Mapeamento.TipoExposicao == 0)
			{
				return true;
			}
			if (variaveisHabilitadas.PessoaExposta && M.Mapeamento.PessoaExposta == 0)
			{
				return true;
			}
			if (M.Mapeamento.Ambiente == 0)
			{
				return true;
			}
			if (M.Mapeamento.Incidencia > 2 || M.Mapeamento.Incidencia < 0)
			{
				return true;
			}
			if (M.Mapeamento.CondicoesOperacao == 0)
			{
				return true;
			}
			if (M.Mapeamento.Energia == 0)
			{
				return true;
			}
			if (M.Mapeamento.CondicaoPerigosa == 0)
			{
				return true;
			}
			if (string.IsNullOrEmpty(M.Mapeamento.Circunstancias))
			{
				return true;
			}
			if (M.Mapeamento.OrigemPerigo == 0)
			{
				return true;
			}
			if (M.Mapeamento.EventoIndesejado == 0)
			{
				return true;
			}
			if (M.Mapeamento.LesaoDano == 0)
			{
				return true;
			}
			// Each selected control must have both a control and a quality, or neither; a
			// half-filled pair such as Controle 4 with Qualidade 0 is an error.
			if (M.ControlesSelecionados.Count > 0)
			{
				if (M.ControlesSelecionados.Where(y => y.Controle > 0 && y.Qualidade == 0).FirstOrDefault() != null)
				{
					return true;
				}
				if (M.ControlesSelecionados.Where(y => y.Controle == 0 && y.Qualidade > 0).FirstOrDefault() != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Applies the same fixed-field checks as VerificarRegistroErros, without the
		/// configuration-dependent variables or the controls.
		/// </summary>
		public static bool VerificarCamposMapeamentosIncorreto(Mapeamento M)
		{
			if (M.Ambiente == 0)
			{
				return true;
			}
			if (M.Incidencia > 2 || M.Incidencia < 0)
			{
				return true;
			}
			if (M.CondicoesOperacao == 0)
			{
				return true;
			}
			if (M.Energia == 0)
			{
				return true;
			}
			if (M.CondicaoPerigosa == 0)
			{
				return true;
			}
			if (string.IsNullOrEmpty(M.Circunstancias))
			{
				return true;
			}
			if (M.OrigemPerigo == 0)
			{
				return true;
			}
			if (M.EventoIndesejado == 0)
			{
				return true;
			}
			if (M.LesaoDano == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies the same control pairing rule as VerificarRegistroErros to a plain list; an
		/// empty list passes.
		/// </summary>
		public static bool VerificarCamposControlesIncorreto(List<MedidaControle> Controles)
		{
			if (Controles.Count > 0)
			{
				if (Controles.Where(y => y.Controle > 0 && y.Qualidade == 0).FirstOrDefault() != null)
				{
					return true;
				}
				if (Controles.Where(y => y.Controle == 0 && y.Qualidade > 0).FirstOrDefault() != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unidade.Ambientes is a comma-separated list of ids. Empty entries are skipped, so
		/// "3,,7," loads ambients 3 and 7, while a non-numeric entry makes Convert.ToInt32 throw.
		/// </summary>
		public static List<Ambiente> RetornarAmbientePorUnidade(Unidade Unidade)
		{
			if (string.IsNullOrEmpty(Unidade.Ambientes))
			{
				return new List<Ambiente>();
			}
			else
			{
				var AmbStr = Unidade.Ambientes.Split(',');
				var Retorno = new List<Ambiente>();
				foreach (var conjunto in AmbStr)
				{
					if (!string.IsNullOrEmpty(conjunto))
					{
						Retorno.Add(AmbienteRepository.RetornarAmbientePorID(Convert.ToInt32(conjunto)));
					}
				}
				return Retorno;
			}
		}

		/// <summary>
		/// Returns true if anything at all has been entered: a control, an evidence or any mapping
		/// field. An untouched record yields false.
		/// </summary>
		public static bool VerificarEdicaoMapeamentoCompleto(MapeamentoSalvar M)
		{
			if ((M.ControlesSelecionados != null && M.ControlesSelecionados.Count > 0) || (M.Evidencias != null && M.Evidencias.Count > 0))
			{
				return true;
			}

			if (M.Mapeamento != null)
			{
				if (M.Mapeamento.Abrangencia > 0)
				{
					return true;
				}
				if (M.Mapeamento.ConscienciaPerigo > 0)
				{
					return true;
				}
				if (M.Mapeamento.Consequencia > 0)
				{
					return true;
				}
				if (M.Mapeamento.TempoExposicao > 0)
				{
					return true;
				}
				if (M.Mapeamento.PessoaExposta > 0)
				{
					return true;
				}
				if (M.Mapeamento.Ambiente > 0)
				{
					return true;
				}
				// Incidencia counts only when it is strictly between 0 and 2.
				if (M.Mapeamento.Incidencia < 2 && M.Mapeamento.Incidencia > 0)
				{
					return true;
				}
				if (M.Mapeamento.CondicoesOperacao > 0)
				{
					return true;
				}
				if (M.Mapeamento.Energia > 0)
				{
					return true;
				}
				if (M.Mapeamento.CondicaoPerigosa > 0)
				{
					return true;
				}
				if (!string.IsNullOrEmpty(M.Mapeamento.Circunstancias))
				{
					return true;
				}
				if (M.Mapeamento.OrigemPerigo > 0)
				{
					return true;
				}
				if (M.Mapeamento.EventoIndesejado > 0)
				{
					return true;
				}
				if (M.Mapeamento.LesaoDano > 0)
				{
					return true;
				}
			}

			return false;
		}

		public static TipoArquivo VerificarExtensaoEvidencia(string URL)
		{
			// Takes everything after the last dot, or the whole string when there is no dot,
			// because LastIndexOf returns -1. Matching is case-insensitive, so "foto.JPG" is
			// classed as an image.
			String NomeArquivo = URL.Substring(URL.LastIndexOf('.') + 1);

			switch (NomeArquivo.ToLower())
			{
				//images
				case "png":
					return TipoArquivo.Imagem;
				case "jpg":
					return TipoArquivo.Imagem;
				case "jpeg":
					return TipoArquivo.Imagem;
				case "gif":
					return TipoArquivo.Gif;
				//texts
				case "txt":
					return TipoArquivo.Txt;
				//documents
				case "pdf":
					return TipoArquivo.PDF;
				//ms word
				case "doc":
					return TipoArquivo.Word;
				case "docx":
					return TipoArquivo.Word;
				//ms excel
				case "xls":
					return TipoArquivo.Excel;
				case "xlt":
					return TipoArquivo.Excel;
				case "xlsx":
					return TipoArquivo.Excel;
				//ms powerpoint
				case "ppt":
					return TipoArquivo.PPT;
				//xml
				case "xml":
					return TipoArquivo.XML;
				default:
					return TipoArquivo.Outro;
			}
		}

		/// <summary>
		/// Returns true for Excel, Word, PDF, PPT, text and unrecognised files, and false for
		/// images, GIFs and XML.
		/// </summary>
		public static bool RetornarEntradaMetodoCamera(string NomeAtual)
		{
			var TipoArquivo = VerificarExtensaoEvidencia(NomeAtual);

			if (
				TipoArquivo == Domain.Enums.TipoArquivo.Excel ||
				TipoArquivo == Domain.Enums.TipoArquivo.Word ||
				TipoArquivo == Domain.Enums.TipoArquivo.PDF ||
				TipoArquivo == Domain.Enums.TipoArquivo.PPT ||
				TipoArquivo == Domain.Enums.TipoArquivo.Txt ||
				TipoArquivo == Domain.Enums.TipoArquivo.Outro)
			{
				return true;
			}

			return false;
		}
	}
}
