/*
 * Keeps the local SQLite Abrangencia table in step with records sent by the server and reads the
 * live rows back. All methods use the single connection held in db. InserirOuAtualizarSinc runs
 * the "D" deletes first, then reads the whole table, and only then sorts each incoming record into
 * InsertAll or UpdateAll. The readers skip rows whose GCRecord is not 0, but the merge matches
 * against every row.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CalleRo.PCL.Banco.Repositorios
{
    public static class AbrangenciaRepository
    {
        /// <summary>
        /// Read once from ConexaoSQLite.db when the class is first touched; every shown repository
        /// takes the same static connection this way.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        public static int DeleteAll()
        {
            // Returns the number of rows removed; unlike Get, it ignores GCRecord.
            return db.Execute("DELETE FROM Abrangencia");
        }

        public static List<Abrangencia> Get()
        {
            List<Abrangencia> a = db.Table<Abrangencia>().Where(x => x.GCRecord == 0).ToList();
            return a;
        }

        public static Abrangencia GetById(int id)
        {
            // Returns null when no row with GCRecord 0 has this OID.
            return db.Table<Abrangencia>().Where(a => a.GCRecord == 0 && a.OID == id).FirstOrDefault();
        }

        /// <summary>
        /// Same merge rule as the other reference lists: insert unseen OIDs, overwrite when the
        /// server timestamp is the same or newer, and delete the local row of each "D" record.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Abrangencia> Lista)
        {
            try
            {
                //Verificar se veio registros
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // Any Acao other than "D", null included, is treated as insert or update.
                List<Abrangencia> ListaInserir = Lista.Where(x => x.Acao != "D").ToList();
                List<Abrangencia> ListaRemover = Lista.Where(x => x.Acao == "D").ToList();
                // One DELETE per record, run before the local read below, so rows removed here
                // cannot be matched later in the same call.
                foreach (var Obj in ListaRemover)
                    db.Execute("DELETE FROM Abrangencia WHERE OID = ?", Obj.OID);

                // Read without a GCRecord filter, so a soft-hidden row still counts as existing
                // and blocks a fresh insert of its OID.
                List<Abrangencia> ListaRecuperada = db.Table<Abrangencia>().ToList();
                List<Abrangencia> Inserir = new List<Abrangencia>();
                List<Abrangencia> Atulizar = new List<Abrangencia>();
                // Empty table, for example after the deletes above cleared it: every non-"D"
                // record is inserted with no timestamp check.
                if (ListaRecuperada == null || ListaRecuperada.Count() <= 0)
                {
                    //Salva nova lista
                    InsertAll(ListaInserir);
                    return;
                }

                //Verificar se esse registro já existe
                foreach (Abrangencia Obj in ListaInserir)
                {
                    // Incoming OIDs of 0 or less never match and so are always inserted.
                    Abrangencia registro = ListaRecuperada.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                    // The "G" round trip drops fractions of a second, so the stamps are compared
                    // to the second: a local 10:15:30.750 and a server 10:15:30.200 both become
                    // 10:15:30, and the server copy wins the tie. A null local SYNC_DATE leaves
                    // DFone null.
                    DateTime? DFone = registro?.SYNC_DATE != null ? DateTime.Parse(DateTime.Parse(registro?.SYNC_DATE ?? DateTime.Now.ToString()).ToString("G")).ToUniversalTime() : (DateTime?)null;
                    DateTime DMobile = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();


                    // With DFone null the comparison is false, so a matched row without a local
                    // stamp is neither updated nor inserted; a newer local stamp also keeps the
                    // local row.
                    if (registro != null && DFone <= DMobile)
                    {
                        // Carries the stored row's ID onto the incoming object so the update
                        // writes over that row.
                        Obj.ID = registro.ID;
                        Atulizar.Add(Obj);
                    }
                    else if (registro == null)
                    {
                        //Inserir
                        Inserir.Add(Obj);
                    }

                }

                //Inserir novos registros
                InsertAll(Inserir);

                //Alterar registros
                UpdateAll(Atulizar);
            }
            catch (Exception ex)
            {
                // Only the inner message is kept; the original exception type and stack trace are
                // not passed on.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: AbrangenciaRepository <br/> " + ex.Message);
            }

        }

        public static int UpdateAll(List<Abrangencia> list)
        {
            try
            {
                // Null or empty input returns 0 without touching the database.
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<Abrangencia> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }

        }

    }
}
