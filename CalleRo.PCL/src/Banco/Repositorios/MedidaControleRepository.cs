/*
 * Stores and queries MedidaControle rows in a local SQLite table through a single connection
 * shared by static methods. Rows can be found by a numeric OID, where 0 means none is set, or by a
 * MobileID string, and many methods try one key and then the other. Incoming lists are merged with
 * stored rows by InsertAllWithSyncDataCompare, InsertOrUpdateMedidasControles or InserirOuAlterar.
 * Local changes are tracked through StatusRegistro and a GCRecord soft-delete flag, and
 * MarcaEnviados sets rows to Enviado. Queries that take a numeric assessment id fall back to the
 * Mobile string when that id is 0.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios
{
	public static class MedidaControleRepository
	{
		/// <summary>
		/// Copied once from ConexaoSQLite.db when the class is initialised, so a connection
		/// assigned there later is not seen by these methods.
		/// </summary>
		static SQLiteConnection db = ConexaoSQLite.db;

		#region Metodos Basicos

		/// <summary>
		/// A null or empty list returns 0 without touching the database; otherwise it returns the
		/// insert count from SQLite.Net. Any failure is rethrown as a plain Exception whose message
		/// names the method with &lt;br/&gt; separators, and the original exception is not attached
		/// as its inner exception.
		/// </summary>
		public static int InsertAll(List<MedidaControle> list)
		{
			try
			{
				if (list == null || list.Count == 0)
				{
					return 0;
				}
				return db.InsertAll(list);
			}
			catch (Exception ex)
			{
				throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// A null entity returns 0 and deletes nothing.
		/// </summary>
		public static int Delete(MedidaControle entity)
		{
			if (entity == null)
			{
				return 0;
			}
			return db.Delete(entity);
		}

		public static int Insert(MedidaControle entity)
		{
			return db.Insert(entity);
		}

		public static int Update(MedidaControle entity)
		{
			return db.Update(entity);
		}

		/// <summary>
		/// Same empty-input and rethrow handling as InsertAll.
		/// </summary>
		public static int UpdateAll(List<MedidaControle> list)
		{
			try
			{
				if (list == null || list.Count == 0)
				{
					return 0;
				}
				return db.UpdateAll(list);
			}
			catch (Exception ex)
			{
				throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
			}
		}

		#endregion

		/// <summary>
		/// Returns only rows that have an OID set (greater than 0).
		/// </summary>
		public static List<MedidaControle> GetMedidasExistentes()
		{
			return db.Table<MedidaControle>().Where(m=> m.OID > 0).ToList();
		}

		/// <summary>
		/// Matches the assessment id as a string and skips soft-deleted rows; a GCRecord of either
		/// null or empty counts as not deleted.
		/// </summary>
		public static List<MedidaControle> GetbyAvaliacaoId(string AvaliacaoId)
		{
			return db.Table<MedidaControle>().Where(a => a.Avaliacao == AvaliacaoId && (a.GCRecord == "" || a.GCRecord == null)).ToList();
		}

		/// <summary>
		/// An int's ToString is never empty, so the first branch runs whenever AvaliacaoId is not
		/// 0. Example: 57 gives "57"; 0 with Mobile "abc" matches rows whose Avaliacao is "abc".
		/// Soft-deleted rows are included, and rows need a non-zero Controle and Categoria.
		/// </summary>
		public static List<MedidaControle> GetbyAvaliacaoIdForPost(int AvaliacaoId, string Mobile)
		{
			string Avaliacao = AvaliacaoId.ToString();

			if (!string.IsNullOrEmpty(Avaliacao) && Avaliacao != "0")
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Avaliacao && a.Controle != 0 && a.Categoria != 0).ToList();
			}
			else if (!string.IsNullOrEmpty(Mobile))
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Mobile && a.Controle != 0 && a.Categoria != 0).ToList();
			}
			else
			{
				// Callers must handle null when neither key is usable.
				return null;
			}
		}

		/// <summary>
		/// Same key choice as GetbyAvaliacaoIdForPost, but soft-deleted rows are left out.
		/// </summary>
		public static List<MedidaControle> GetbyAvaliacaoIdEMobile(int AvaliacaoId, string Mobile)
		{
			string Avaliacao = AvaliacaoId.ToString();

			if (!string.IsNullOrEmpty(Avaliacao) && Avaliacao != "0")
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Avaliacao && a.Controle != 0 && a.Categoria != 0 && (a.GCRecord == "" || a.GCRecord == null)).ToList();
			}
			else if (!string.IsNullOrEmpty(Mobile))
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Mobile && a.Controle != 0 && a.Categoria != 0 && (a.GCRecord == "" || a.GCRecord == null)).ToList();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same filter as GetbyAvaliacaoIdEMobile, but returns an empty list instead of null when
		/// neither key is usable.
		/// </summary>
		public static List<MedidaControle> GetByAvaliacaoEMobileReturnMedida(int AvaliacaoId, string Mobile)
		{
			string Avaliacao = AvaliacaoId.ToString();

			if (!string.IsNullOrEmpty(Avaliacao) && Avaliacao != "0")
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Avaliacao && a.Controle != 0 && a.Categoria != 0 && (a.GCRecord == "" || a.GCRecord == null)).ToList();
			}
			else if (!string.IsNullOrEmpty(Mobile))
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Mobile && a.Controle != 0 && a.Categoria != 0 && (a.GCRecord == "" || a.GCRecord == null)).ToList();
			}
			else
			{
				return new List<MedidaControle>();
			}
		}

		/// <summary>
		/// Same filter as GetbyAvaliacaoIdForPost, including soft-deleted rows, but returns an
		/// empty list instead of null.
		/// </summary>
		public static List<MedidaControle> GetMedidaControleParaControleMapPage(int AvaliacaoId, string Mobile)
		{
			string Avaliacao = AvaliacaoId.ToString();

			if (!string.IsNullOrEmpty(Avaliacao) && Avaliacao != "0")
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Avaliacao && a.Controle != 0 && a.Categoria != 0).ToList();
			}
			else if (!string.IsNullOrEmpty(Mobile))
			{
				return db.Table<MedidaControle>().Where(a => a.Avaliacao == Mobile && a.Controle != 0 && a.Categoria != 0).ToList();
			}
			else
			{
				return new List<MedidaControle>();
			}
		}

		public static List<MedidaControle> GetMedidaControleForPost()
		{
			// Selects rows still to send (new, changed or soft-deleted on the device) that have both a Controle and a Qualidade set.
			return db.Table<MedidaControle>().Where(a => a.StatusRegistro == StatusRegistro.NovoOuAtualizado && a.Controle != 0 && a.Qualidade != 0).ToList();
		}

		/// <summary>
		/// Tries the string id first and then the nullable int id. Example: Controle 12 with "m-1"
		/// finds nothing, so avaliacaoId 40 searches Avaliacao "40". A null avaliacaoId becomes an
		/// empty string.
		/// </summary>
		public static MedidaControle GetByControle(int Controle, int? avaliacaoId, string AvaliacaoId)
		{
			var medidaRes = (MedidaControle)db.Table<MedidaControle>().Where(a => a.Controle == Controle && a.Avaliacao == AvaliacaoId).FirstOrDefault();

			if (medidaRes == null)
			{
				var idRecorrecia = avaliacaoId.ToString();
				medidaRes = (MedidaControle)db.Table<MedidaControle>().Where(a => a.Controle == Controle && a.Avaliacao == idRecorrecia).FirstOrDefault();
			}

			return medidaRes;
		}

		/// <summary>
		/// Rows that have no OID yet.
		/// </summary>
		public static List<MedidaControle> GetMapeamentoOIDNulo()
		{
			return db.Table<MedidaControle>().Where(a => a.OID == 0).ToList();
		}

		/// <summary>
		/// Looks each item up by OID when it has one, otherwise by MobileID. A stored match is
		/// deleted only when the item has GCRecord "1", the stored row is Enviado and has no OID.
		/// Other matches are overwritten whole by the item, and items with no match are inserted.
		/// </summary>
		public static void InsertOrUpdateMedidasControles(List<MedidaControle> listaMedidaControle)
		{
			foreach (MedidaControle item in listaMedidaControle)
			{
				var medidaDb = item.OID > 0 ? (MedidaControle)db.Table<MedidaControle>().Where(X => X.OID == item.OID).FirstOrDefault() : (MedidaControle)db.Table<MedidaControle>().Where(a => a.MobileID == item.MobileID).FirstOrDefault();

				if (medidaDb != null)
				{
					// Carries the stored row's MedidaControleId over to the incoming item before
					// it is written.
					item.MedidaControleId = medidaDb.MedidaControleId;

					if (item.GCRecord == "1" && medidaDb.StatusRegistro == StatusRegistro.Enviado && medidaDb.OID <= 0)
					{
						//DELETAR
						Delete(item);
					}
					else
					{
						Update(item);
					}
				}
				else
				{
					//INSERIR
					Insert(item);
				}
			}
		}

		/// <summary>
		/// Merges server rows into the table, using SYNC_DATE so that the later version is kept.
		/// </summary>
		public static void InsertAllWithSyncDataCompare(List<MedidaControle> medidasControles)
		{
			var resultado = db.Table<MedidaControle>().Count();

			foreach (MedidaControle medidaControle in medidasControles)
			{
				// The && binds tighter than ||, so this matches on the same OID, or on the same
				// non-empty MobileID. An incoming OID of 0 only matches on MobileID.
				var medidaDb = (from a in db.Table<MedidaControle>() where (medidaControle.OID > 0 && a.OID == medidaControle.OID) || a.MobileID == medidaControle.MobileID && a.MobileID != "" select a).FirstOrDefault();

				// An incoming row with both Controle and Qualidade at 0 removes the stored copy,
				// found by OID first and then by MobileID. If neither lookup finds a row, Delete
				// receives null and returns 0.
				if (medidaControle.Controle == 0 && medidaControle.Qualidade == 0)
				{
					var medidaApagar = (from a in db.Table<MedidaControle>() where medidaControle.OID > 0 && a.OID == medidaControle.OID select a).FirstOrDefault();
					if (medidaApagar == null)
					{
						medidaApagar = (from a in db.Table<MedidaControle>() where a.MobileID == medidaControle.MobileID select a).FirstOrDefault();
					}

					Delete(medidaApagar);
				}
				else
				{
					if (medidaDb == null)
					{
						// New rows are stored as Processado.
						medidaControle.StatusRegistro = StatusRegistro.Processado;
						Insert(medidaControle);
					}
					else
					{
						// Both dates go through ToUniversalTime, which treats an unspecified-kind
						// DateTime as local. Example: stored 10:00Z and payload 10:00Z updates the
						// row, while a payload of 09:59Z leaves it alone.
						var dataDb = medidaDb.SYNC_DATE.ToUniversalTime();
						var dataPayload = medidaControle.SYNC_DATE.ToUniversalTime();

						if (dataPayload >= dataDb)
						{
							// Only status, OID, Controle, Qualidade and Avaliacao are copied;
							// other stored columns keep their values.
							medidaDb.StatusRegistro = StatusRegistro.Processado;
							medidaDb.OID = medidaControle.OID;
							medidaDb.Controle = medidaControle.Controle;
							medidaDb.Qualidade = medidaControle.Qualidade;
							medidaDb.Avaliacao = medidaControle.Avaliacao;

							Update(medidaDb);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces stored rows with a list. Only items not marked "D", not soft-deleted and with a
		/// positive Controle and Qualidade are reinserted, tagged with Status. Rows matching any
		/// item in the list are deleted by OID or MobileID first, so items that were filtered out
		/// are simply removed.
		/// </summary>
		public static void InserirOuAlterar(List<MedidaControle> Lista, StatusRegistro Status)
		{
			try
			{
				if (Lista == null || Lista.Count <= 0)
				{
					return;
				}

				var listaAlterar = Lista.Where(x => x.Acao != "D" && string.IsNullOrEmpty(x.GCRecord) && x.Controle > 0 && x.Qualidade > 0).ToList();

				listaAlterar.ForEach(X =>
				{
					X.StatusRegistro = Status;
				});

				// An empty table skips the deletes and only bulk-inserts.
				if (db.Table<MedidaControle>().FirstOrDefault() == null)
				{
					InsertAll(listaAlterar);
				}
				else
				{
					int retornoDelete = 0;

					// On platforms other than iOS and Android a non-empty table is left unchanged.
					if (Device.RuntimePlatform == "iOS")
					{
						var listaComOID = Lista.Where(Y => Y.OID > 0).ToList();
						var listaComMobile = Lista.Where(Y => !string.IsNullOrEmpty(Y.MobileID)).ToList();

						DeletarComOID(listaComOID);
						DeletarComMobile(listaComMobile);

						InsertAll(listaAlterar);
						AlterarStatusRegistro(listaAlterar, Status);
					}
					else if (Device.RuntimePlatform == "Android")
					{
						// Splits into chunks of at most 998 so each IN (...) list stays under 999
						// bound parameters, the default cap in older SQLite builds. Example: 2500
						// items give chunks of 998, 998 and 504. RemoveRange empties the caller's
						// Lista.
						List<List<MedidaControle>> ListaDivididaAva = new List<List<MedidaControle>>();
						for (int i = Lista.Count, j = 0; j < i; j++)
						{
							if (Lista.Count <= 0)
							{
								break;
							}

							var listaTake = Lista.Take(998).ToList();
							ListaDivididaAva.Add(listaTake);

							Lista.RemoveRange(0, listaTake.Count);
						}

						for (int i = 0; i < ListaDivididaAva.Count(); i++)
						{
							var listaComOID = ListaDivididaAva[i].Where(Y => Y.OID > 0).ToList();
							var listaComMobile = ListaDivididaAva[i].Where(Y => !string.IsNullOrEmpty(Y.MobileID)).ToList();

							retornoDelete += DeletarComOID(listaComOID);
							retornoDelete += DeletarComMobile(listaComMobile);
						}

						listaAlterar.ForEach(x =>
						{
							x.StatusRegistro = Status;
						});
						InsertAll(listaAlterar);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Método: InserirOuAlterar <br/> Classe: MedidaControleRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Soft-deletes each row by setting GCRecord to "1" and stamping SYNC_DATE in UTC;
		/// StatusRegistro is left unchanged.
		/// </summary>
		public static void MarcaRemovidos(List<MedidaControle> listaMedidasControles)
		{
			foreach (MedidaControle item in listaMedidasControles)
			{
				item.GCRecord = "1";
				item.SYNC_DATE = DateTime.Now.ToUniversalTime();
				Update(item);
			}
		}

		public static void MarcaEnviados(List<MedidaControle> listaMedidasControles)
		{
			foreach (MedidaControle item in listaMedidasControles)
			{
				item.StatusRegistro = StatusRegistro.Enviado;
				Update(item);
			}
		}

		/// <summary>
		/// Updates the listed columns on rows whose OID matches, taking the status from Status
		/// rather than from M. An OID of 0 matches every row that has no OID.
		/// </summary>
		public static void AlterarComOID(MedidaControle M, StatusRegistro Status)
		{
			try
			{
				db.Execute(@"Update MedidaControle
                             set Controle = ?, 
                                 Qualidade = ?, 
                                 Categoria = ?, 
                                 GCRecord = ?, 
                                 UsuarioAlteracao = ?, 
                                 StatusRegistro = ?, 
                                 SYNC_DATE = ?
                             where OID = ? ",
							 M.Controle, M.Qualidade, M.Categoria, M.GCRecord, M.UsuarioAlteracao, Status, M.SYNC_DATE, M.OID);

			}
			catch (Exception ex)
			{
				throw new Exception("Método: AlterarComOID <br/> Classe: MedidaControleRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Matches on MobileID and also writes M.OID, so a device-created row takes on the OID
		/// given in M.
		/// </summary>
		public static void AlterarComMobileID(MedidaControle M, StatusRegistro Status)
		{
			try
			{
				db.Execute(@"Update MedidaControle
                             set Controle = ?, 
                                 Qualidade = ?, 
                                 Categoria = ?, 
                                 GCRecord = ?, 
                                 UsuarioAlteracao = ?, 
                                 StatusRegistro = ?, 
                                 SYNC_DATE = ?, 
                                 OID = ?
                             where MobileID = ? ",
							 M.Controle, M.Qualidade, M.Categoria, M.GCRecord, M.UsuarioAlteracao, Status, M.SYNC_DATE, M.OID, M.MobileID);

			}
			catch (Exception ex)
			{
				throw new Exception("Método: AlterarComMobileID <br/> Classe: MedidaControleRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// The first placeholder is the new value and the second is the old one, so every row
		/// pointing at the mobile assessment id is moved to OIDAvaliacao.
		/// </summary>
		public static void AlterarMedidaAvaliacaoMobile(string AvaliacaoMobile, string OIDAvaliacao)
		{
			db.Execute("update MedidaControle set Avaliacao = ? where Avaliacao = ?", OIDAvaliacao, AvaliacaoMobile);
		}

		/// <summary>
		/// Parameters must follow the order of the placeholders in the SQL: Status, then every
		/// MobileID, then every OID. Example: two items give "MobileID in (?,?) or OID in (?,?)"
		/// with five parameters.
		/// </summary>
		public static void AlterarStatusRegistro(List<MedidaControle> Lista, StatusRegistro Status)
		{
			try
			{
				if (Lista == null || Lista.Count <= 0)
				{
					return;
				}

				var listaOID = Lista.Select(Y => Y.OID.ToString()).ToList();
				var listaMobile = Lista.Select(Y => Y.MobileID).ToList();

				string OIDComMB = string.Join(",", listaOID.Select(x => "?").ToList());
				string MOBILEComMB = string.Join(",", listaMobile.Select(x => "?").ToList());

				List<object> Param = new List<object>();

				Param.Add(Status);
				Param.AddRange(listaMobile);
				Param.AddRange(listaOID);

				db.Execute("update MedidaControle set StatusRegistro = ? where MobileID in (" + MOBILEComMB + ") or OID in (" + OIDComMB + ")", Param.ToArray());
			}
			catch (Exception ex)
			{
				throw new Exception("Método: AlterarStatusRegistro <br/> Classe: MedidaControleRepository <br/> " + ex.Message);
			}
		}

		public static void AlterarMedidasPorID(List<MedidaControle> Medidas)
		{
			db.UpdateAll(Medidas);
		}

		/// <summary>
		/// Hard-deletes every row of the given assessments, with one placeholder per value.
		/// </summary>
		public static void ExcluirPorAvaliacao(List<string> Avaliacoes)
		{
			if (Avaliacoes == null || Avaliacoes.Count <= 0)
			{
				return;
			}

			var AvaliacoesComMB = string.Join(",", Avaliacoes.Select(x => "?").ToList());

			db.Execute("delete from MedidaControle where Avaliacao in (" + AvaliacoesComMB + ")", Avaliacoes.Cast<object>().ToArray());
		}

		public static void DeletarControlesPorAvaliacao(string Avaliacao)
		{
			if (string.IsNullOrEmpty(Avaliacao))
			{
				return;
			}

			db.Execute("delete from MedidaControle where Avaliacao in ( ? )", Avaliacao);
		}

		/// <summary>
		/// Returns the number of rows deleted; OIDs are bound as strings.
		/// </summary>
		public static int DeletarComOID(List<MedidaControle> Lista)
		{
			try
			{
				if (Lista == null || Lista.Count <= 0)
				{
					return 0;
				}
				var listaComOID = Lista.Select(Y => Y.OID).ToList();

				var OIDComMB = string.Join(",", listaComOID.Select(x => "?").ToList());

				return db.Execute("Delete from MedidaControle where OID in (" + OIDComMB + ")", listaComOID.Select(x => x.ToString()).ToArray());
			}
			catch (Exception ex)
			{
				throw new Exception("Método: DeletarComOID <br/> Classe: MedidaControleRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// A null MobileID in the IN list matches no row.
		/// </summary>
		public static int DeletarComMobile(List<MedidaControle> Lista)
		{
			try
			{
				if (Lista == null || Lista.Count <= 0)
				{
					return 0;
				}

				var listaComOID = Lista.Select(Y => Y.MobileID).ToList();

				var OIDComMB = string.Join(",", listaComOID.Select(x => "?").ToList());

				return db.Execute("Delete from MedidaControle where MobileID in (" + OIDComMB + ")", listaComOID.ToArray());

			}
			catch (Exception ex)
			{
				throw new Exception("Método: DeletarComMobile <br/> Classe: MedidaControleRepository <br/> " + ex.Message);
			}
		}

		/// <summary>
		/// Clears the whole table and returns the number of rows removed.
		/// </summary>
		public static int DeleteAll()
		{
			return db.Execute("DELETE FROM MedidaControle");
		}
	}
}
