/*
 * Holds the local Dominio table and merges server lists into it over the shared SQLite connection.
 * Unlike the reads in the other repositories, Get here returns every row regardless of GCRecord.
 * The merge uses Get as its snapshot of stored rows. InserirOuAtualizarSinc deletes the "D" OIDs
 * first, reads the snapshot, then builds an insert batch and an update batch for InsertAll and
 * UpdateAll.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class DominioRepository
    {
        /// <summary>
        /// Taken from ConexaoSQLite.db when the class is first touched and shared by every method
        /// below.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM Dominio");
        }

        /// <summary>
        /// Date-based merge: new OIDs inserted, known OIDs updated when the incoming sync date is
        /// equal or later, "D" items delete the local row with their OID.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Dominio> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                List<Dominio> listaIns_Atu = Lista.Where(x => x.Acao != "D").ToList();
                foreach (var Obj in Lista.Where(x => x.Acao == "D"))
                    db.Execute("DELETE FROM Dominio WHERE OID = ?", Obj.OID);

                // Read after the deletes, so OIDs just removed count as unknown and their non-"D"
                // twins in the batch are inserted.
                List<Dominio> ListaBanco = Get();


                List<Dominio> ListaInserir = new List<Dominio>();
                List<Dominio> ListaAtualizar = new List<Dominio>();

                // An empty table skips the date parsing entirely, so in that case missing
                // SYNC_DATE values do not throw.
                if (ListaBanco == null || ListaBanco.Count() <= 0)
                {
                    InsertAll(listaIns_Atu);

                }
                else
                {
                    foreach (var Obj in listaIns_Atu)
                    {
                        var ObjBanco = ListaBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // The double parse through "G" truncates both dates to whole seconds
                        // before they are compared in UTC.
                        DateTime ObjBancoSyncServer = (ObjBanco == null ? default(DateTime) : DateTime.Parse(DateTime.Parse(ObjBanco.SYNC_DATE).ToString("G")).ToUniversalTime());
                        DateTime ObjSyncServer = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // A stored row dated after the incoming one matches neither branch, so
                        // that item is left out of both batches.
                        if (ObjBanco != null && ObjBancoSyncServer <= ObjSyncServer)
                        {
                            // Keeps the stored row's ID on the incoming object before it is queued
                            // for update.
                            Obj.ID = ObjBanco.ID;
                            ListaAtualizar.Add(Obj);
                        }
                        else if (ObjBanco == null)
                        {
                            ListaInserir.Add(Obj);
                        }
                    }

                    // Each call returns 0 at once for an empty batch, so a sync with only updates
                    // or only inserts issues just one write.
                    InsertAll(ListaInserir);
                    UpdateAll(ListaAtualizar);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: DominioRepository <br/> " + e.Message);
            }
        }

        public static int UpdateAll(List<Dominio> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);

            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        public static int InsertAll(List<Dominio> list)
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

        public static List<Dominio> Get()
        {
            // Returns an empty list rather than null when the table has no rows.
            return db.Table<Dominio>().ToList();
        }
    }
}
