using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco;

public static class AmbienteRepository
{
	private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

	public static List<Ambiente> Get()
	{
		return db.Table<Ambiente>().Where(a => a.GCRecord == 0).ToList();
	}

	public static Ambiente RetornarAmbientePorID(int ID)
	{
		return db.Table<Ambiente>().Where(x => x.OID == ID).FirstOrDefault();
	}

	public static void InserirOuAtualizarSinc(List<Ambiente> Lista)
	{
		try
		{
			//caso n tenha nada no array da DLL nao faz nada
			if (Lista == null || Lista.Count() <= 0)
			{
				return;
			}

			var InserirOuAtualizar = Lista.Where(x => x.Acao != "D").ToList();
			// Records marked "D" are split out here and removed from the local database.
			var Deletar = Lista.Where(x => x.Acao == "D").ToList();

			foreach (var Obj in Deletar)
			{
				if (Obj.OID > 0)
				{
					db.Execute("DELETE FROM Ambiente WHERE OID = ?", Obj.OID);
				}
			}

			//pega os que estao no banco
			var AmbienteBanco = db.Table<Ambiente>().ToList();

			List<Ambiente> ListaInserir = new List<Ambiente>();
			List<Ambiente> ListaAtualizar = new List<Ambiente>();

			if (AmbienteBanco == null || AmbienteBanco.Count() <= 0)
			{
				//caso nao tenha nenhum registro no banco insere todos da DLL
				InsertAll(InserirOuAtualizar);
			}
			else
			{
				//caso nao existe no banco insere, caso exite verifica o SYNCDATE e troca pelo mais novo
				foreach (var Obj in InserirOuAtualizar)
				{
					// A server OID of zero or less never matches, so such records are always
					// inserted as new.
					Ambiente Existe = AmbienteBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

					DateTime DataBanco, DataDll;

					if (Existe != null)
					{
						DataBanco = DateTime.Parse(DateTime.Parse(Existe.SYNC_DATE).ToString());
						DataBanco = DataBanco.ToUniversalTime();
					}
					else
					{
						// Records not found locally fall to the insert branch, so this date is
						// never compared against.
						DataBanco = new DateTime();
					}

					DataDll = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString());
					DataDll = DataDll.ToUniversalTime();

					//se o registro vier do sinc e for mais novo atualiza se não mantem a versao do banco local
					//caso o registro n exista insere
					if (Existe != null && DataBanco <= DataDll)
					{
						// The incoming record takes the local row's ID so the update hits the
						// existing row rather than a new one.
						Obj.ID = Existe.ID;
						ListaAtualizar.Add(Obj);
					}

					else if (Existe == null)
					{
						ListaInserir.Add(Obj);
					}
				}

				//insere
				InsertAll(ListaInserir);

				//update
				UpdateAll(ListaAtualizar);

			}

		}
		catch (Exception ex)
		{
			// Only the message is kept; the original exception and its stack trace are lost.
			throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: AmbienteRepository <br/> " + ex.Message);
		}
	}

	public static int DeleteAll()
	{
		var sql = "DELETE FROM Ambiente";
		return db.Execute(sql);
	}
	public static int UpdateAll(List<Ambiente> list)
	{
		try
		{
			if (list == null || list.Count == 0)
			{
				return 0;
			}

			return db.UpdateAll(list, true);

		}
		catch (Exception ex)
		{
			throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
		}
	}

	public static int InsertAll(List<Ambiente> list)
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

}
