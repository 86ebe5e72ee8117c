/*
 * Syncs the local Consequencia table from server lists through the shared SQLite connection. Get
 * and GetById hide rows whose GCRecord is not 0. InserirOuAtualizarSinc works in this order:
 * per-OID deletes for "D" items, a read of the whole table, then a split of the remaining items
 * into inserts for unknown OIDs and updates for known ones. Both batches go through InsertAll and
 * UpdateAll, which return 0 for a null or empty list.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class ConsequenciaRepository
    {
        /// <summary>
        /// Read from ConexaoSQLite.db once, at type initialization; a later change to that field
        /// does not reach this class.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM Consequencia");
        }

        public static List<Consequencia> Get()
        {
            return db.Table<Consequencia>().Where(a => a.GCRecord == 0).ToList();
        }
        public static Consequencia GetById(int id)
        {
            // Yields null when no row has this OID or the matching row has a nonzero GCRecord.
            return db.Table<Consequencia>().Where(a => a.GCRecord == 0 && a.OID == id).FirstOrDefault();
        }

        /// <summary>
        /// Inserts new OIDs and updates known ones whose incoming sync date is not older than the
        /// stored one; "D" items delete the local row with their OID.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Consequencia> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                List<Consequencia> listaIns_Atu = Lista.Where(x => x.Acao != "D").ToList();
                // These deletes are committed before the merge reads the table; an exception later
                // in the method leaves them in place.
                foreach (var Obj in Lista.Where(x => x.Acao == "D"))
                    db.Execute("DELETE FROM Consequencia WHERE OID = ?", Obj.OID);

                List<Consequencia> ListaBanco = db.Table<Consequencia>().ToList();


                List<Consequencia> ListaInserir = new List<Consequencia>();
                List<Consequencia> ListaAtualizar = new List<Consequencia>();

                if (ListaBanco == null || ListaBanco.Count() <= 0)
                {
                    InsertAll(listaIns_Atu);
                }
                else
                {
                    foreach (var Obj in listaIns_Atu)
                    {
                        // Comparison is against all rows, so a soft-deleted row with the same
                        // OID is found and updated.
                        var ObjBanco = ListaBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Both dates lose their fractional seconds in the "G" round trip, so
                        // 12:30:05.750 and 12:30:05.200 compare as equal and lead to an update.
                        DateTime ObjBancoSyncServer = (ObjBanco == null ? default(DateTime) : DateTime.Parse(DateTime.Parse(ObjBanco.SYNC_DATE).ToString("G")).ToUniversalTime());
                        DateTime ObjSyncServer = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // When the stored date is later, the item is skipped: it is neither
                        // inserted nor updated.
                        if (ObjBanco != null && ObjBancoSyncServer <= ObjSyncServer)
                        {
                            // The incoming object takes the stored row's ID, so the update carries
                            // the local ID value rather than the one that arrived.
                            Obj.ID = ObjBanco.ID;
                            ListaAtualizar.Add(Obj);
                        }
                        else if (ObjBanco == null)
                        {
                            ListaInserir.Add(Obj);
                        }
                    }

                    // Inserts are written before updates, and the row counts they return are
                    // discarded here.
                    InsertAll(ListaInserir);
                    UpdateAll(ListaAtualizar);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: ConsequenciaRepository <br/> " + e.Message);
            }
        }

        public static int UpdateAll(List<Consequencia> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Returns the number of rows the connection reports as updated.
                return db.UpdateAll(list);

            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        public static int InsertAll(List<Consequencia> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.InsertAll(list);

            }
            catch (Exception e)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }
    }
}
