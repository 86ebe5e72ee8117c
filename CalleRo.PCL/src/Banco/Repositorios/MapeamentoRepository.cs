/*
 * Keeps the local SQLite table of Mapeamento rows: it reads rows through filtered queries, writes
 * them through single, bulk and raw-SQL statements, and reconciles incoming lists against what is
 * already stored. All methods share one static connection and one table. A row is found either by
 * the pair OIDMapeamento/OIDAvaliacao or, for rows created on the device, by
 * MobileID_Mapeamento/MobileID_Avaliacao. Most lookups treat a GCRecord of null, "" or "0" as
 * live. StatusRegistro carries sync state: GetMapeamentoForPost selects NovoOuAtualizado and
 * PendenteAnexar rows, DeletaGCRecord sets PendenteAnexar, MarcaEnviados sets Enviado, and
 * incoming rows get Processado or a caller-given status.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalleRo.PCL.Banco.Repositorios
{

	/// <summary>
	/// Static, so it keeps no state of its own beyond the shared connection held in db.
	/// </summary>
	public static class MapeamentoRepository
	{
		/// <summary>
		/// Read from ConexaoSQLite.db once, when the class is initialized. Every method below goes
		/// through this one connection.
		/// </summary>
		static SQLiteConnection db = ConexaoSQLite.db;

		/// <summary>
		/// Returns every row, including soft-deleted ones with a GCRecord set.
		/// </summary>
		public static List<Mapeamento> GetAll()
		{

			return db.Table<Mapeamento>().ToList();

		}

		/// <summary>
		/// Returns the count that sqlite-net reports for the insert. No duplicate check is made, so
		/// the same mapping can be stored twice unless the caller deletes it first.
		/// </summary>
		public static int Insert(Mapeamento entity)
		{

			return db.Insert(entity);

		}

		/// <summary>
		/// A null or empty list returns 0 without touching the database. Any failure is rethrown as
		/// a plain Exception whose message holds the method name with &lt;br/&gt; separators and
		/// the original message; the original exception is not attached as the inner exception.
		/// </summary>
		public static int InsertAll(List<Mapeamento> list)
		{

			try
			{
				if (list == null || list.Count == 0)
				{
					return 0;
				}

				return db.InsertAll(list, true);


			}
			catch (Exception ex)
			{
				throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
			}


		}

		/// <summary>
		/// sqlite-net updates the row by the entity's primary key, so the entity must already come
		/// from or match a stored row.
		/// </summary>
		public static int Update(Mapeamento entity)
		{

			return db.Update(entity);

		}

		/// <summary>
		/// A null entity returns 0 instead of reaching the connection. InsertAllWithSyncDataCompare
		/// relies on this when the row it looked for was not found.
		/// </summary>
		public static int Delete(Mapeamento entity)
		{

			if (entity == null)
			{
				return 0;
			}

			return db.Delete(entity);

		}

		/// <summary>
		/// Returns all rows sharing the mapping OID, with no GCRecord filter, so soft-deleted rows
		/// are included.
		/// </summary>
		public static List<Mapeamento> GetAvaliacoesMapeamento(int OIDMapeamento)
		{
			return db.Table<Mapeamento>().Where(m => m.OIDMapeamento == OIDMapeamento).ToList();
		}

		/// <summary>
		/// Returns the first live row for this mapping OID. When several evaluation rows share the
		/// OID, which one comes first is left to SQLite.
		/// </summary>
		public static Mapeamento GetMapeamentoPorOID(int OIDMapeamento)
		{
			return db.Table<Mapeamento>().Where(m => m.OIDMapeamento == OIDMapeamento
													 && (m.GCRecord_Mapeamento == null
															|| m.GCRecord_Mapeamento == ""
															|| m.GCRecord_Mapeamento == "0"
														)).FirstOrDefault();
		}

		/// <summary>
		/// Same live filter as GetMapeamentoPorOID, keyed on the device-generated MobileID of the
		/// mapping.
		/// </summary>
		public static Mapeamento GetMapeamentoPorMobileID(string MobileID_Mapeamento)
		{
			return db.Table<Mapeamento>().Where(m => m.MobileID_Mapeamento == MobileID_Mapeamento
													 && (m.GCRecord_Mapeamento == null
															|| m.GCRecord_Mapeamento == ""
															|| m.GCRecord_Mapeamento == "0"
														)).FirstOrDefault();
		}

		/// <summary>
		/// Unidade is a string column that holds either a unit OID as digits or a unit MobileID.
		/// This compares against the digits, so id 42 matches Unidade "42" only. No GCRecord filter
		/// is applied.
		/// </summary>
		public static List<Mapeamento> GetByUnidadeId(int unidadeId)
		{
			return db.Table<Mapeamento>().Where(m => m.Unidade == unidadeId.ToString()).ToList();
		}

		/// <summary>
		/// Unlike the other lookups, a null GCRecord does not count as live here. Only "" and "0"
		/// pass, so rows stored with null GCRecord values are left out.
		/// </summary>
		public static List<Mapeamento> GetMapeamentosExistentes(int OIDClasseRisco)
		{
			return db.Table<Mapeamento>().Where(m => (m.GCRecord_Avaliacao == "" || m.GCRecord_Avaliacao == "0")
													 && (m.GCRecord_Mapeamento == "" || m.GCRecord_Mapeamento == "0")
													 && m.ClasseRisco == OIDClasseRisco).ToList();
		}

		/// <summary>
		/// Both keys must match and both GCRecord fields must be live. The result is null when
		/// either the mapping or its evaluation is soft-deleted.
		/// </summary>
		public static Mapeamento GetMapeamentoPorID(int IDMapeamento, int IDAvaliacao)
		{
			return db.Table<Mapeamento>().Where(m => (m.GCRecord_Avaliacao == null
													|| m.GCRecord_Avaliacao == ""
													|| m.GCRecord_Avaliacao == "0"
												   )
												  && (m.GCRecord_Mapeamento == null
													  || m.GCRecord_Mapeamento == ""
													  || m.GCRecord_Mapeamento == "0"
													 )
												  && m.OIDAvaliacao == IDAvaliacao
												  && m.OIDMapeamento == IDMapeamento).FirstOrDefault();
		}

		/// <summary>
		/// Mobile-ID counterpart of GetMapeamentoPorID, for pairs created on the device that may
		/// have no OIDs yet.
		/// </summary>
		public static Mapeamento GetMapeamentoPorMobile(string IDMapeamento, string IDAvaliacao)
		{
			return db.Table<Mapeamento>().Where(m => (m.GCRecord_Avaliacao == null
													 || m.GCRecord_Avaliacao == ""
													 || m.GCRecord_Avaliacao == "0"
														)
												&& (m.GCRecord_Mapeamento == null
													 || m.GCRecord_Mapeamento == ""
													 || m.GCRecord_Mapeamento == "0"
													)
												&& m.MobileID_Avaliacao == IDAvaliacao
												&& m.MobileID_Mapeamento == IDMapeamento).FirstOrDefault();
		}

		/// <summary>
		/// Picks a lookup from whichever keys are filled. With no evaluation key at all, it
		/// searches by mapping only: by OID when OIDMap &gt; 0, otherwise by MobIDMap. With an
		/// evaluation key, the mapping key is OIDMap when it is &gt; 0, else MobIDMap, and the
		/// evaluation key is MobIDAvaliacao when it is filled, else OIDAvaliacao. Example: (10, 0,
		/// "", "a1") looks up OIDMapeamento 10 with MobileID_Avaliacao "a1". The result is null
		/// when OIDMap &lt;= 0 and MobIDMap is empty.
		/// </summary>
		public static Mapeamento GetMapeamentoPorMobileID_Ou_OID(int OIDMap, int OIDAvaliacao, string MobIDMap, string MobIDAvaliacao)
		{
			if (OIDAvaliacao == 0 && string.IsNullOrEmpty(MobIDAvaliacao))
			{
				if (OIDMap > 0)
				{
					return GetMapeamentoPorOID(OIDMap);
				}

				return GetMapeamentoPorMobileID(MobIDMap);
			}
			else
			{
				// Reaching this branch means OIDAvaliacao is non-zero or MobIDAvaliacao is filled,
				// so the else-if below is hit only when OIDAvaliacao carries the key.
				if (OIDMap > 0)
				{
					if (!string.IsNullOrEmpty(MobIDAvaliacao))
					{
						return db.Table<Mapeamento>().Where(m => m.OIDMapeamento == OIDMap
															&& m.MobileID_Avaliacao == MobIDAvaliacao
															&& (m.GCRecord_Avaliacao == null
																	|| m.GCRecord_Avaliacao == ""
																	|| m.GCRecord_Avaliacao == "0"
																)
															&& (m.GCRecord_Mapeamento == null
																	|| m.GCRecord_Mapeamento == ""
																	|| m.GCRecord_Mapeamento == "0"
																)).FirstOrDefault();
					}
					else if (OIDAvaliacao != 0)
					{
						return db.Table<Mapeamento>().Where(m => m.OIDMapeamento == OIDMap
															&& m.OIDAvaliacao == OIDAvaliacao
															&& (m.GCRecord_Avaliacao == null
																	|| m.GCRecord_Avaliacao == ""
																	|| m.GCRecord_Avaliacao == "0"
																)
															&& (m.GCRecord_Mapeamento == null
																	|| m.GCRecord_Mapeamento == ""
																	|| m.GCRecord_Mapeamento == "0"
																)).FirstOrDefault();
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(MobIDMap))
					{
						if (!string.IsNullOrEmpty(MobIDAvaliacao))
						{
							return db.Table<Mapeamento>().Where(m => m.MobileID_Mapeamento == MobIDMap
																&& m.MobileID_Avaliacao == MobIDAvaliacao
																&& (m.GCRecord_Avaliacao == null
																	|| m.GCRecord_Avaliacao == ""
																	|| m.GCRecord_Avaliacao == "0"
																)
																&& (m.GCRecord_Mapeamento == null
																	|| m.GCRecord_Mapeamento == ""
																	|| m.GCRecord_Mapeamento == "0"
																)).FirstOrDefault();
						}
						else
						{
							return db.Table<Mapeamento>().Where(m => m.MobileID_Mapeamento == MobIDMap
																&& m.OIDAvaliacao == OIDAvaliacao
																&& (m.GCRecord_Avaliacao == null
																	|| m.GCRecord_Avaliacao == ""
																	|| m.GCRecord_Avaliacao == "0"
																)
																&& (m.GCRecord_Mapeamento == null
																	|| m.GCRecord_Mapeamento == ""
																	|| m.GCRecord_Mapeamento == "0"
																)).FirstOrDefault();
						}
					}
				}

				// Reached when there is an evaluation key but neither mapping key is usable.
				return null;
			}
		}

		/// <summary>
		/// Returns every row that already has a mapping OID, live or soft-deleted, for any risk
		/// class.
		/// </summary>
		public static List<Mapeamento> GetMapeamentosExistentes()
		{

			return db.Table<Mapeamento>().Where(m => m.OIDMapeamento > 0).ToList();

		}

		/// <summary>
		/// MapeamentoId is a separate field from OIDMapeamento. It is kept unchanged when
		/// InsertAllWithSyncDataCompare updates a row.
		/// </summary>
		public static Mapeamento GetByMapeamentoId(int mapeamentoId)
		{
			return db.Table<Mapeamento>().Where(m => m.MapeamentoId == mapeamentoId).FirstOrDefault();
		}

		/// <summary>
		/// A row leaves this selection once MarcaEnviados sets it to Enviado, or once an incoming
		/// row is stored over it with Processado.
		/// </summary>
		public static List<Mapeamento> GetMapeamentoForPost()
		{
			// Selects every row created, changed or soft-deleted on the device (NovoOuAtualizado),
			// whatever its OID, plus every row marked PendenteAnexar by DeletaGCRecord.
			return db.Table<Mapeamento>().Where(a => a.StatusRegistro == StatusRegistro.NovoOuAtualizado
													  || a.StatusRegistro == StatusRegistro.PendenteAnexar
													).ToList();
		}

		/// <summary>
		/// OIDMapeamento is an int, so a missing OID shows up as 0 here rather than null.
		/// </summary>
		public static List<Mapeamento> GetMapeamentoOIDNulo()
		{
			return db.Table<Mapeamento>().Where(a => a.OIDMapeamento == 0).ToList();
		}

		/// <summary>
		/// Attaches the Unidade object to each mapping. Mappings whose Unidade parses as an int are
		/// joined on Unidade.OID, and the others are joined on Unidade.MobileID. Example: Unidade
		/// "15" meets the unit with OID 15, and "a1b2" meets the unit with MobileID "a1b2". This is
		/// an inner join: a mapping with no matching unit is dropped, and one matching several
		/// units appears once per unit. The OID-matched rows come first in the result. The output
		/// is new Mapeamento objects, so later edits to them do not reach the input list.
		/// </summary>
		public static List<Mapeamento> GetInnerJoinUnidadeMapeamento(List<Unidade> ListaUnidade, List<Mapeamento> ListaMapeamentos)
		{
			try
			{

				// Only a throwaway out target for TryParse. Both lambdas write into it, and its
				// value is never read.
				int OID;
				List<Mapeamento> ListaCampoNumerico = ListaMapeamentos.Where(x => Int32.TryParse(x.Unidade, out OID)).ToList();
				// A null Unidade fails TryParse and lands in this list. Enumerable.Join never
				// matches a null key, so such a mapping is dropped from the result.
				List<Mapeamento> ListaCampoMobileID = ListaMapeamentos.Where(x => !Int32.TryParse(x.Unidade, out OID)).ToList();

				// Convert.ToInt32 cannot fail here, because this list holds only values that
				// TryParse has already accepted.
				List<Mapeamento> ListaMapeamentosTratada1 = ListaUnidade.Join(ListaCampoNumerico,
	x => x.OID, y => Convert.ToInt32(y.Unidade), (uni, map) => new Mapeamento
	{
		OID = map.OID,
		OIDAvaliacao = map.OIDAvaliacao,
		Unidade = uni.OID.ToString(),
		_Unidade = uni,
		ClasseRisco = map.ClasseRisco,
		Abrangencia = map.Abrangencia,
		Acao = map.Acao,
		Ambiente = map.Ambiente,
		Circunstancias = map.Circunstancias,
		CondicaoPerigosa = map.CondicaoPerigosa,
		CondicoesOperacao = map.CondicoesOperacao,
		ConscienciaPerigo = map.ConscienciaPerigo,
		Consequencia = map.Consequencia,
		EficaciaControle = map.EficaciaControle,
		Energia = map.Energia,
		EventoIndesejado = map.EventoIndesejado,
		Evidencia1 = map.Evidencia1,
		Evidencia2 = map.Evidencia2,
		Evidencia3 = map.Evidencia3,
		GCRecord_Avaliacao = map.GCRecord_Avaliacao,
		GCRecord_Mapeamento = map.GCRecord_Mapeamento,
		Incidencia = map.Incidencia,
		IntensidadeExposicao = map.IntensidadeExposicao,
		LesaoDano = map.LesaoDano,
		Locked = map.Locked,
		MapeamentoId = map.MapeamentoId,
		MobileID_Avaliacao = map.MobileID_Avaliacao,
		MobileID_JustificativaAvaliacao = map.MobileID_JustificativaAvaliacao,
		MobileID_JustificativaMapeamento = map.MobileID_JustificativaMapeamento,
		MobileID_Mapeamento = map.MobileID_Mapeamento,
		OIDMapeamento = map.OIDMapeamento,
		OrigemPerigo = map.OrigemPerigo,
		PessoaExposta = map.PessoaExposta,
		Probabilidade = map.Probabilidade,
		Severidade = map.Severidade,
		StatusRegistro = map.StatusRegistro,
		SYNC_DATE_Avaliacao = map.SYNC_DATE_Avaliacao,
		SYNC_DATE_Mapeamento = map.SYNC_DATE_Mapeamento,
		TempoExposicao = map.TempoExposicao,
		Temporalidade = map.Temporalidade,
		TipoExposicao = map.TipoExposicao,
		UsuarioAlteracao_Avaliacao = map.UsuarioAlteracao_Avaliacao,
		UsuarioAlteracao_Mapeamento = map.UsuarioAlteracao_Mapeamento
	}
	).ToList();

				// Unidade keeps the unit's MobileID, because this unit has not been linked to an
				// OID. AlterarUnidade later rewrites these values.
				List<Mapeamento> ListaMapeamentosTratada2 = ListaUnidade.Join(ListaCampoMobileID,
	x => x.MobileID, y => y.Unidade, (uni, map) => new Mapeamento
	{
		OID = map.OID,
		OIDAvaliacao = map.OIDAvaliacao,
		Unidade = uni.MobileID,
		_Unidade = uni,
		ClasseRisco = map.ClasseRisco,
		Abrangencia = map.Abrangencia,
		Acao = map.Acao,
		Ambiente = map.Ambiente,
		Circunstancias = map.Circunstancias,
		CondicaoPerigosa = map.CondicaoPerigosa,
		CondicoesOperacao = map.CondicoesOperacao,
		ConscienciaPerigo = map.ConscienciaPerigo,
		Consequencia = map.Consequencia,
		EficaciaControle = map.EficaciaControle,
		Energia = map.Energia,
		EventoIndesejado = map.EventoIndesejado,
		Evidencia1 = map.Evidencia1,
		Evidencia2 = map.Evidencia2,
		Evidencia3 = map.Evidencia3,
		GCRecord_Avaliacao = map.GCRecord_Avaliacao,
		GCRecord_Mapeamento = map.GCRecord_Mapeamento,
		Incidencia = map.Incidencia,
		IntensidadeExposicao = map.IntensidadeExposicao,
		LesaoDano = map.LesaoDano,
		Locked = map.Locked,
		MapeamentoId = map.MapeamentoId,
		MobileID_Avaliacao = map.MobileID_Avaliacao,
		MobileID_JustificativaAvaliacao = map.MobileID_JustificativaAvaliacao,
		MobileID_JustificativaMapeamento = map.MobileID_JustificativaMapeamento,
		MobileID_Mapeamento = map.MobileID_Mapeamento,
		OIDMapeamento = map.OIDMapeamento,
		OrigemPerigo = map.OrigemPerigo,
		PessoaExposta = map.PessoaExposta,
		Probabilidade = map.Probabilidade,
		Severidade = map.Severidade,
		StatusRegistro = map.StatusRegistro,
		SYNC_DATE_Avaliacao = map.SYNC_DATE_Avaliacao,
		SYNC_DATE_Mapeamento = map.SYNC_DATE_Mapeamento,
		TempoExposicao = map.TempoExposicao,
		Temporalidade = map.Temporalidade,
		TipoExposicao = map.TipoExposicao,
		UsuarioAlteracao_Avaliacao = map.UsuarioAlteracao_Avaliacao,
		UsuarioAlteracao_Mapeamento = map.UsuarioAlteracao_Mapeamento
	}
	).ToList();

				List<Mapeamento> ListaMapeamentosTratada = new List<Mapeamento>();

				ListaMapeamentosTratada.AddRange(ListaMapeamentosTratada1);
				ListaMapeamentosTratada.AddRange(ListaMapeamentosTratada2);

				return ListaMapeamentosTratada;
			}
			catch (Exception ex)
			{
				throw new Exception("Método: GetInnerJoinUnidadeMapeamento <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Returns the first row for an evaluation OID. No GCRecord filter is applied.
		/// </summary>
		public static Mapeamento GetMapeamentoByAvaliacao(int OID)
		{
			return db.Table<Mapeamento>().Where(m => m.OIDAvaliacao == OID).FirstOrDefault();
		}

		#region [UpdateByServer]
		/// <summary>
		/// Each incoming mapping is either removed, inserted or merged, depending on the GCRecord
		/// state of the incoming row and whether a local match exists. A null list throws from the
		/// foreach.
		/// </summary>
		public static void InsertAllWithSyncDataCompare(List<Mapeamento> mapeamentos)
		{
			foreach (var mapeamento in mapeamentos)
			{
				// Verifica se já existe no banco de dados usando OIDMapeamento + OIDAvaliacao ou caso seja um item criado offline compara pelo MobileId_Mapeamento
				var registroNoBancoDeDados = db.Table<Mapeamento>()
						.Where(a => mapeamento.OIDMapeamento > 0 && a.OIDMapeamento == mapeamento.OIDMapeamento &&
									a.OIDAvaliacao == mapeamento.OIDAvaliacao ||
									(a.MobileID_Mapeamento == mapeamento.MobileID_Mapeamento &&
									a.MobileID_Mapeamento != ""))
						.FirstOrDefault();

				// Caso este mapeamento esteja deletado será deletado fisicamente do local
				if (!string.IsNullOrEmpty(mapeamento.GCRecord_Mapeamento))
				{
					// A mapping deleted on the server removes the local match found above. When
					// no match was found, Delete receives null and returns 0.
					Delete(registroNoBancoDeDados);
				}
				else if (registroNoBancoDeDados == null)
				{
					// A new row is stored as Processado, so it is not sent back by
					// GetMapeamentoForPost.
					mapeamento.StatusRegistro = StatusRegistro.Processado;
					Insert(mapeamento);
				}
				else
				{
					// Caso o registro passado por parâmetro seja igual ou mais recente que o do banco de dados iremos atualizar o registro.
					var syncDateRegistroServidor = mapeamento.SYNC_DATE_Mapeamento.ToUniversalTime();
					// Both dates are converted to UTC so that Local and Utc values are compared on
					// the same clock. A value of Unspecified kind is treated as local time by
					// ToUniversalTime.
					var syncDateRegistroDB = registroNoBancoDeDados.SYNC_DATE_Mapeamento.ToUniversalTime();
					// On equal dates the incoming row wins. An older incoming row is ignored,
					// which leaves the local row and its StatusRegistro as they are. A newer one
					// overwrites local fields even when the local row is still NovoOuAtualizado.
					if (syncDateRegistroServidor >= syncDateRegistroDB)
					{
						// The copy below keeps the local primary key, MapeamentoId,
						// MobileID_Mapeamento, Acao and both justification MobileIDs. Everything
						// else is taken from the incoming row.
						registroNoBancoDeDados.StatusRegistro = StatusRegistro.Processado;
						registroNoBancoDeDados.OIDMapeamento = mapeamento.OIDMapeamento;
						registroNoBancoDeDados.OIDAvaliacao = mapeamento.OIDAvaliacao;
						registroNoBancoDeDados.MobileID_Avaliacao = mapeamento.MobileID_Avaliacao;
						registroNoBancoDeDados.Abrangencia = mapeamento.Abrangencia;
						registroNoBancoDeDados.Ambiente = mapeamento.Ambiente;
						registroNoBancoDeDados.Circunstancias = mapeamento.Circunstancias;
						registroNoBancoDeDados.ClasseRisco = mapeamento.ClasseRisco;
						registroNoBancoDeDados.CondicaoPerigosa = mapeamento.CondicaoPerigosa;
						registroNoBancoDeDados.CondicoesOperacao = mapeamento.CondicoesOperacao;
						registroNoBancoDeDados.ConscienciaPerigo = mapeamento.ConscienciaPerigo;
						registroNoBancoDeDados.Consequencia = mapeamento.Consequencia;
						registroNoBancoDeDados.EficaciaControle = mapeamento.EficaciaControle;
						registroNoBancoDeDados.Energia = mapeamento.Energia;
						registroNoBancoDeDados.EventoIndesejado = mapeamento.EventoIndesejado;
						registroNoBancoDeDados.Evidencia1 = mapeamento.Evidencia1;
						registroNoBancoDeDados.Evidencia2 = mapeamento.Evidencia2;
						registroNoBancoDeDados.Evidencia3 = mapeamento.Evidencia3;
						registroNoBancoDeDados.GCRecord_Mapeamento = mapeamento.GCRecord_Mapeamento;
						registroNoBancoDeDados.GCRecord_Avaliacao = mapeamento.GCRecord_Avaliacao;
						registroNoBancoDeDados.Incidencia = mapeamento.Incidencia;
						registroNoBancoDeDados.IntensidadeExposicao = mapeamento.IntensidadeExposicao;
						registroNoBancoDeDados.LesaoDano = mapeamento.LesaoDano;
						registroNoBancoDeDados.Locked = mapeamento.Locked;
						registroNoBancoDeDados.OrigemPerigo = mapeamento.OrigemPerigo;
						registroNoBancoDeDados.PessoaExposta = mapeamento.PessoaExposta;
						registroNoBancoDeDados.Probabilidade = mapeamento.Probabilidade;
						registroNoBancoDeDados.Severidade = mapeamento.Severidade;
						registroNoBancoDeDados.SYNC_DATE_Avaliacao = mapeamento.SYNC_DATE_Avaliacao;
						registroNoBancoDeDados.SYNC_DATE_Mapeamento = mapeamento.SYNC_DATE_Mapeamento;
						registroNoBancoDeDados.TempoExposicao = mapeamento.TempoExposicao;
						registroNoBancoDeDados.Temporalidade = mapeamento.Temporalidade;
						registroNoBancoDeDados.TipoExposicao = mapeamento.TipoExposicao;
						registroNoBancoDeDados.Unidade = mapeamento.Unidade;
						registroNoBancoDeDados.UsuarioAlteracao_Avaliacao = mapeamento.UsuarioAlteracao_Avaliacao;
						registroNoBancoDeDados.UsuarioAlteracao_Mapeamento = mapeamento.UsuarioAlteracao_Mapeamento;

						Update(registroNoBancoDeDados);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Writes an incoming list. Items with Acao "D" are only removed, and all other items are
		/// replaced. A null or empty list returns at once. If the table is empty, the rows to keep
		/// are inserted directly and keep the StatusRegistro they arrived with. On a platform other
		/// than iOS or Android, a non-empty table is left unchanged.
		/// </summary>
		public static void InserirOuAlterar(List<Mapeamento> Lista, StatusRegistro Status)
		{
			try
			{
				if (Lista == null || Lista.Count <= 0)
				{
					return;
				}

				List<Mapeamento> ListaGravar = Lista.Where(x => x.Acao != "D").ToList();
				List<Mapeamento> ListaDeletar = Lista.Where(x => x.Acao == "D").ToList();

				if (db.Table<Mapeamento>().FirstOrDefault() == null)
				{
					InsertAll(ListaGravar);
				}
				else
				{
					int linhasAfetadas = 0;

					// On iOS the rows to keep are deleted by key, reinserted, and then given
					// Status by a separate update. Deleted items go through one delete call with
					// no batching.
					if (Device.RuntimePlatform == Device.iOS)
					{
						if (ListaGravar != null && ListaGravar.Count > 0)
						{
							DeletarMapeamentoPorOIDEMobile(ListaGravar);
							InsertAll(ListaGravar);
							AlterarStatusRegistro(ListaGravar, Status);
						}

						if (ListaDeletar != null && ListaDeletar.Count > 0)
						{
							DeletarMapeamentoPorOIDEMobile(ListaDeletar);
						}
					}
					else if (Device.RuntimePlatform == Device.Android)
					{
						// On Android every item, kept or deleted, goes through the batched delete.
						// The kept rows then get Status set in memory before a single insert.
						List<List<Mapeamento>> loteEquipe = new List<List<Mapeamento>>();

						// Variável que soma o total delete.
						int loteDeletar = 0;

						// The batches are cut from a copy, so the caller's list (still used by the
						// deletes after this call) is left whole.
						Lista = new List<Mapeamento>(Lista);

						// Este "for" separar a lista em listas menores de 499 itens cada.
						for (int i = 0, sizelist = Lista.Count; i < sizelist; i++)
						{
							// Caso a lista esteja vazia encerra o processo.
							if (Lista.Count <= 0)
							{
								break;
							}

							// Lista de mapeamentos que será adicionada em loteEquipe. 
							List<Mapeamento> listaSeparada = Lista.Take(499).ToList();

							// Adiciona a lista separada na lista de listas.
							loteEquipe.Add(listaSeparada);

							// Removendo todos os mapeamentos da lista que foram adicionados em "listaSeparada".
							Lista.RemoveRange(0, listaSeparada.Count);
						}

						// Este "for" deleta todos os mapeamentos de "loteEquipe". O máximo de ID's são de 499 para cada iteração do "for".
						for (int i = 0; i < loteEquipe.Count(); i++)
						{
							// The returned counts are summed but not used afterward.
							loteDeletar += DeletarMapeamentoPorOIDEMobile(loteEquipe[i]);
						}

						ListaGravar.ForEach(x => x.StatusRegistro = Status);
						linhasAfetadas = InsertAll(ListaGravar);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Método: InserirOuAlterar <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Each item is written back separately by primary key. The change therefore applies only
		/// to rows whose primary key is already set on the object.
		/// </summary>
		public static void MarcaEnviados(List<Mapeamento> mapeamentosEnviados)
		{
			foreach (var item in mapeamentosEnviados)
			{
				item.StatusRegistro = StatusRegistro.Enviado;
				Update(item);
			}
		}

		/// <summary>
		/// For each unit, any mapping whose Unidade still holds the unit's MobileID is repointed to
		/// the unit's OID. Example: unit MobileID "x9" with OID 31 turns Unidade "x9" into 31. A
		/// null list returns, and any exception from the updates is caught and discarded, so
		/// updates done before the failure stay.
		/// </summary>
		public static void AlterarUnidade(List<Unidade> Unidades)
		{
			try
			{
				if (Unidades == null)
				{
					return;
				}

				foreach (var item in Unidades)
				{
					db.Execute(@"update Mapeamento
                                 set Unidade = ?
                                 where
                                 Unidade = ?
                                ",
					   item.OID,
					   item.MobileID);
				}
			}
			catch (Exception)
			{

			}


		}

		/// <summary>
		/// Sets Status in two statements: one for items that have both OIDs, one for items that
		/// have both MobileIDs. An item with both kinds of key goes into both. An item with neither
		/// full pair is not touched.
		/// </summary>
		public static void AlterarStatusRegistro(List<Mapeamento> Lista, StatusRegistro Status)
		{
			try
			{
				if (Lista == null || Lista.Count <= 0)
				{
					return;
				}

				// The two IN lists are tested separately. A row matches when its OIDMapeamento is
				// anywhere in the first list and its OIDAvaliacao is anywhere in the second, not
				// only when it matches the same item's pair.
				var ListaCOIDM = Lista.Where(X => X.OIDMapeamento > 0 && X.OIDAvaliacao > 0).Select(Y => Y.OIDMapeamento.ToString()).ToList();
				var ListaCOIDA = Lista.Where(X => X.OIDMapeamento > 0 && X.OIDAvaliacao > 0).Select(Y => Y.OIDAvaliacao.ToString()).ToList();

				var ListaMIDMSemOID = Lista.Where(X => !String.IsNullOrEmpty(X.MobileID_Avaliacao) && !String.IsNullOrEmpty(X.MobileID_Mapeamento)).Select(Y => Y.MobileID_Mapeamento).ToList();
				var ListaMIDASemOID = Lista.Where(X => !String.IsNullOrEmpty(X.MobileID_Avaliacao) && !String.IsNullOrEmpty(X.MobileID_Mapeamento)).Select(Y => Y.MobileID_Avaliacao).ToList();

				// One "?" per value. For two items (5/7 and 6/8) the SQL reads "in (?,?) ... in
				// (?,?)" and the arguments are [Status, "5", "6", "7", "8"], with Status first to
				// fill the SET placeholder.
				var QuestionCOIDM = String.Join(",", ListaCOIDM.Select(x => "?").ToList());
				var QuestionCOIDA = String.Join(",", ListaCOIDA.Select(x => "?").ToList());

				var QuestionMIDM = String.Join(",", ListaMIDMSemOID.Select(x => "?").ToList());
				var QuestionMIDA = String.Join(",", ListaMIDASemOID.Select(x => "?").ToList());

				List<object> listaCOID = new List<object>();
				listaCOID.Add(Status);
				listaCOID.AddRange(ListaCOIDM);
				listaCOID.AddRange(ListaCOIDA);

				List<object> listaSemOID = new List<object>();
				listaSemOID.Add(Status);
				listaSemOID.AddRange(ListaMIDMSemOID);
				listaSemOID.AddRange(ListaMIDASemOID);

				// An empty list yields "in ()", which SQLite evaluates as false, so that statement
				// updates nothing.
				db.Execute($@"update Mapeamento set StatusRegistro = ? where OIDMapeamento in ({ QuestionCOIDM }) and OIDAvaliacao in ({ QuestionCOIDA })", listaCOID.ToArray());
				db.Execute($@"update Mapeamento set StatusRegistro = ? where MobileID_Mapeamento in ({ QuestionMIDM }) and MobileID_Avaliacao in ({ QuestionMIDA })", listaSemOID.ToArray());
			}
			catch (Exception ex)
			{
				throw new Exception("Método: AlterarStatusRegistro <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Overwrites 34 columns of every row matching the OID pair, Status among them, and binds
		/// 36 arguments in placeholder order. Locked, Acao and the MobileIDs are not written. When
		/// no row matches, nothing changes and no error is raised.
		/// </summary>
		public static void AlterarComOID(Mapeamento M, StatusRegistro Status)
		{
			try
			{
				db.Execute(@"Update Mapeamento
                         set Unidade = ?,
                             Ambiente = ?,
                             Energia = ?,
                             CondicaoPerigosa = ?,
                             Circunstancias = ?,
                             OrigemPerigo = ?,
                             Incidencia = ?,
                             CondicoesOperacao = ?,
                             Temporalidade = ?,
                             TipoExposicao = ?,
                             Evidencia1 = ? ,
                             Evidencia2 = ?,
                             Evidencia3 = ?,
                             SYNC_DATE_Mapeamento = ?,
                             EventoIndesejado = ? ,
                             IntensidadeExposicao = ?,
                             LesaoDano = ?,
                             TempoExposicao = ?,
                             ConscienciaPerigo = ?,
                             PessoaExposta = ?,
                             EficaciaControle = ?,
                             Consequencia = ?,
                             Abrangencia = ?,
                             Probabilidade = ?,
                             Severidade = ?,
                             ClasseRisco = ?,
                             UsuarioAlteracao_Mapeamento = ?,
                             UsuarioAlteracao_Avaliacao = ?,
                             MobileID_JustificativaAvaliacao = ?,
                             MobileID_JustificativaMapeamento = ?,
                             SYNC_DATE_Avaliacao = ?,
                             GCRecord_Mapeamento = ?,
                             GCRecord_Avaliacao = ?,
                             StatusRegistro = ?
                         where OIDMapeamento = ? and
                               OIDAvaliacao = ?                        
                        ",
					   M.Unidade,
					   M.Ambiente,
					   M.Energia,
					   M.CondicaoPerigosa,
					   M.Circunstancias,
					   M.OrigemPerigo,
					   M.Incidencia,
					   M.CondicoesOperacao,
					   M.Temporalidade,
					   M.TipoExposicao,
					   M.Evidencia1,
					   M.Evidencia2,
					   M.Evidencia3,
					   M.SYNC_DATE_Mapeamento,
					   M.EventoIndesejado,
					   M.IntensidadeExposicao,
					   M.LesaoDano,
					   M.TempoExposicao,
					   M.ConscienciaPerigo,
					   M.PessoaExposta,
					   M.EficaciaControle,
					   M.Consequencia,
					   M.Abrangencia,
					   M.Probabilidade,
					   M.Severidade,
					   M.ClasseRisco,
					   M.UsuarioAlteracao_Mapeamento,
					   M.UsuarioAlteracao_Avaliacao,
					   M.MobileID_JustificativaAvaliacao,
					   M.MobileID_JustificativaMapeamento,
					   M.SYNC_DATE_Avaliacao,
					   M.GCRecord_Mapeamento,
					   M.GCRecord_Avaliacao,
					   Status,
					   M.OIDMapeamento,
					   M.OIDAvaliacao);



			}
			catch (Exception ex)
			{
				throw new Exception("Método: AlterarComOID <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Like AlterarComOID, but it finds the row by its two MobileIDs and also writes both OIDs,
		/// 38 arguments in all. After this, a row created on the device can be found by OID as
		/// well.
		/// </summary>
		public static void AlterarComMobileIDMapeamento(Mapeamento M, StatusRegistro Status)
		{
			try
			{
				db.Execute(@"Update Mapeamento
                             set Unidade = ?,
                                 Ambiente = ?,
                                 Energia = ?,
                                 CondicaoPerigosa = ?,
                                 Circunstancias = ?,
                                 OrigemPerigo = ?,
                                 Incidencia = ?,
                                 CondicoesOperacao = ?,
                                 Temporalidade = ?,
                                 TipoExposicao = ?,
                                 Evidencia1 = ? ,
                                 Evidencia2 = ?,
                                 Evidencia3 = ?,
                                 SYNC_DATE_Mapeamento = ?,
                                 EventoIndesejado = ? ,
                                 IntensidadeExposicao = ?,
                                 LesaoDano = ?,
                                 TempoExposicao = ?,
                                 ConscienciaPerigo = ?,
                                 PessoaExposta = ?,
                                 EficaciaControle = ?,
                                 Consequencia = ?,
                                 Abrangencia = ?,
                                 Probabilidade = ?,
                                 Severidade = ?,
                                 ClasseRisco = ?,
                                 UsuarioAlteracao_Mapeamento = ?,
                                 UsuarioAlteracao_Avaliacao = ?,
                                 MobileID_JustificativaAvaliacao = ?,
                                 MobileID_JustificativaMapeamento = ?,
                                 SYNC_DATE_Avaliacao = ?,
                                 GCRecord_Mapeamento = ?,
                                 GCRecord_Avaliacao = ?,
                                 StatusRegistro = ?,
                                 OIDMapeamento = ?,
                                 OIDAvaliacao = ?
                             where MobileID_Mapeamento = ? and MobileID_Avaliacao = ?           
                        ",
					   M.Unidade,
					   M.Ambiente,
					   M.Energia,
					   M.CondicaoPerigosa,
					   M.Circunstancias,
					   M.OrigemPerigo,
					   M.Incidencia,
					   M.CondicoesOperacao,
					   M.Temporalidade,
					   M.TipoExposicao,
					   M.Evidencia1,
					   M.Evidencia2,
					   M.Evidencia3,
					   M.SYNC_DATE_Mapeamento,
					   M.EventoIndesejado,
					   M.IntensidadeExposicao,
					   M.LesaoDano,
					   M.TempoExposicao,
					   M.ConscienciaPerigo,
					   M.PessoaExposta,
					   M.EficaciaControle,
					   M.Consequencia,
					   M.Abrangencia,
					   M.Probabilidade,
					   M.Severidade,
					   M.ClasseRisco,
					   M.UsuarioAlteracao_Mapeamento,
					   M.UsuarioAlteracao_Avaliacao,
					   M.MobileID_JustificativaAvaliacao,
					   M.MobileID_JustificativaMapeamento,
					   M.SYNC_DATE_Avaliacao,
					   M.GCRecord_Mapeamento,
					   M.GCRecord_Avaliacao,
					   Status,
					   M.OIDMapeamento,
					   M.OIDAvaliacao,
					   M.MobileID_Mapeamento,
					   M.MobileID_Avaliacao);


			}
			catch (Exception ex)
			{

				throw new Exception("Método: AlterarComMobileIDMapeamento <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Soft delete. Both GCRecord fields get "2", so the live filters above skip the row, and
		/// PendenteAnexar puts it in GetMapeamentoForPost. Only the first row with this
		/// OIDMapeamento is marked, even if other evaluation rows share the OID.
		/// </summary>
		public static void DeletaGCRecord(int OID)
		{
			Mapeamento ME = db.Table<Mapeamento>().Where(a => a.OIDMapeamento == OID).FirstOrDefault();

			ME.GCRecord_Mapeamento = "2";
			ME.GCRecord_Avaliacao = "2";
			// DateTime.Now.ToUniversalTime() gives the same instant as DateTime.UtcNow, so both
			// stamps are in UTC.
			ME.SYNC_DATE_Avaliacao = DateTime.Now.ToUniversalTime();
			ME.SYNC_DATE_Mapeamento = DateTime.Now.ToUniversalTime();
			ME.StatusRegistro = StatusRegistro.PendenteAnexar;

			Update(ME);
		}

		/// <summary>
		/// Same soft delete as the OID overload, keyed on MobileID_Mapeamento only.
		/// </summary>
		public static void DeletaGCRecord(string MobileID)
		{
			Mapeamento ME = db.Table<Mapeamento>().Where(a => a.MobileID_Mapeamento == MobileID).FirstOrDefault();

			ME.GCRecord_Mapeamento = "2";
			ME.GCRecord_Avaliacao = "2";
			ME.SYNC_DATE_Avaliacao = DateTime.Now.ToUniversalTime();
			ME.SYNC_DATE_Mapeamento = DateTime.Now.ToUniversalTime();
			ME.StatusRegistro = StatusRegistro.PendenteAnexar;

			Update(ME);
		}

		/// <summary>
		/// Removes every row with no filter, soft-deleted rows and rows not yet sent included.
		/// </summary>
		public static int DeleteAll()
		{
			return db.Execute("DELETE FROM Mapeamento");
		}

		/// <summary>
		/// Runs three deletes and returns the sum of their counts. The first hits rows whose OID
		/// pair is in the items that have both OIDs, with the same cross-list matching as
		/// AlterarStatusRegistro. The second does the same for items that have both MobileIDs. The
		/// third hits items keyed only by mapping. Empty IN lists match nothing.
		/// </summary>
		public static int DeletarMapeamentoPorOIDEMobile(List<Mapeamento> Lista)
		{
			try
			{
				if (Lista == null || Lista.Count <= 0)
				{
					return 0;
				}

				var ListaCOIDM = Lista.Where(X => X.OIDMapeamento > 0 && X.OIDAvaliacao > 0).Select(Y => Y.OIDMapeamento.ToString()).ToList();
				var ListaCOIDA = Lista.Where(X => X.OIDMapeamento > 0 && X.OIDAvaliacao > 0).Select(Y => Y.OIDAvaliacao.ToString()).ToList();

				var ListaMIDMSemOID = Lista.Where(X => !String.IsNullOrEmpty(X.MobileID_Avaliacao) && !String.IsNullOrEmpty(X.MobileID_Mapeamento)).Select(Y => Y.MobileID_Mapeamento).ToList();
				var ListaMIDASemOID = Lista.Where(X => !String.IsNullOrEmpty(X.MobileID_Avaliacao) && !String.IsNullOrEmpty(X.MobileID_Mapeamento)).Select(Y => Y.MobileID_Avaliacao).ToList();

				// Items with a mapping OID and OIDAvaliacao 0. The third delete removes every row
				// with that OIDMapeamento, whatever its evaluation. Example: an item with
				// OIDMapeamento 12 and OIDAvaliacao 0 deletes all rows carrying 12.
				var ListaKMIDM = Lista.Where(X => X.OIDMapeamento > 0 && X.OIDAvaliacao == 0).Select(Y => Y.OIDMapeamento.ToString()).ToList();

				// Items with a mapping MobileID but no evaluation MobileID. Through the OR in the
				// third delete, they also remove every row of that mapping.
				var ListaKMIDM2 = Lista.Where(X => String.IsNullOrEmpty(X.MobileID_Avaliacao) && !String.IsNullOrEmpty(X.MobileID_Mapeamento)).Select(Y => Y.MobileID_Mapeamento).ToList();

				var QuestionCOIDM = String.Join(",", ListaCOIDM.Select(x => "?").ToList());
				var QuestionCOIDA = String.Join(",", ListaCOIDA.Select(x => "?").ToList());

				var QuestionMIDM = String.Join(",", ListaMIDMSemOID.Select(x => "?").ToList());
				var QuestionMIDA = String.Join(",", ListaMIDASemOID.Select(x => "?").ToList());

				var QuestionKMIDM = String.Join(",", ListaKMIDM.Select(x => "?").ToList());
				var QuestionKMIDM2 = String.Join(",", ListaKMIDM2.Select(x => "?").ToList());

				List<object> listaCOID = new List<object>();
				listaCOID.AddRange(ListaCOIDM);
				listaCOID.AddRange(ListaCOIDA);

				List<object> listaSemOID = new List<object>();
				listaSemOID.AddRange(ListaMIDMSemOID);
				listaSemOID.AddRange(ListaMIDASemOID);

				// The order here, OIDs then MobileIDs, must follow the placeholder order of the
				// third statement.
				List<object> listaKIDM = new List<object>();
				listaKIDM.AddRange(ListaKMIDM);
				listaKIDM.AddRange(ListaKMIDM2);


				return db.Execute($@"delete from Mapeamento where OIDMapeamento in ({ QuestionCOIDM }) and OIDAvaliacao in ({ QuestionCOIDA })", listaCOID.ToArray()) +
					   db.Execute($@"delete from Mapeamento where MobileID_Mapeamento in ({ QuestionMIDM }) and MobileID_Avaliacao in ({ QuestionMIDA })", listaSemOID.ToArray()) +
					   db.Execute($@"delete from Mapeamento where OIDMapeamento in ({ QuestionKMIDM }) or MobileID_Mapeamento in ({ QuestionKMIDM2 })", listaKIDM.ToArray());
			}
			catch (Exception ex)
			{
				throw new Exception("Método: DeletarMapeamentoPorOIDEMobile <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// One delete per item, each removing all rows with that OIDMapeamento whatever their
		/// evaluation. No transaction is opened here, so if a later delete fails, the earlier ones
		/// stay applied. A null list is rethrown in the wrapped message.
		/// </summary>
		public static void DeletarComOID(List<Mapeamento> Lista)
		{
			try
			{
				foreach (var item in Lista)
				{
					db.Execute(@"Delete from Mapeamento where OIDMapeamento = ?", item.OIDMapeamento);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Método: DeletarComOID <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Both MobileIDs must match. A null argument binds as "= NULL", which SQL never treats as
		/// true, so nothing is deleted.
		/// </summary>
		public static void DeletaPorMobileID(string MobileIDMapeamento, string MobileIDAvaliacao)
		{

			try
			{
				db.Execute(@"Delete from Mapeamento where MobileID_Mapeamento = ? and MobileID_Avaliacao = ?", MobileIDMapeamento, MobileIDAvaliacao);
			}
			catch (Exception ex)
			{
				throw new Exception("Método: DeletaPorMobileID <br/> Classe: MapeamentoRepository <br/> " + ex.Message);
			}
		}
	}
}
