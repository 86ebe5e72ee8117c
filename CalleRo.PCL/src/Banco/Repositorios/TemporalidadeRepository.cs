/*
 * Stores Temporalidade rows locally and merges server batches into them. The merge reads all local
 * rows and queues each non-"D" row for insert or update by OID and SYNC_DATE. It writes those
 * queues, and only after that deletes the rows named by "D" entries. Get hides rows with a
 * non-zero GCRecord.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class TemporalidadeRepository
    {
        private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static int DeleteAll()
        {
            var sql = "DELETE FROM Temporalidade";
            // Empties the table and returns the row count reported by the connection.
            var sql1 = db.Execute(sql);
            return sql1;
        }

        public static List<Temporalidade> Get()
        {
            var TemporalidadeList = db.Table<Temporalidade>().Where(a => a.GCRecord == 0).ToList();
            return TemporalidadeList;
        }

        /// <summary>
        /// Merges a server batch of Temporalidade rows. A null or empty batch is a no-op. Rows
        /// flagged "D" delete the matching local row.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Temporalidade> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var ListNoDel = Lista.Where(x => x.Acao != "D").ToList();
                var ListDel = Lista.Where(x => x.Acao == "D").ToList();

                // This read comes before any deletion, so a row that a "D" entry will remove can
                // still be matched and updated first.
                var ListaBase = db.Table<Temporalidade>().ToList();

                var insert = new List<Temporalidade>();
                var update = new List<Temporalidade>();

                // With no local rows, every non-"D" row is inserted directly, without any
                // date comparison.
                if (ListaBase == null || ListaBase.Count() <= 0)
                    TemporalidadeRepository.InsertAll(ListNoDel);
                else
                {
                    foreach (var Obj in ListNoDel)
                    {
                        // Only a positive stored OID can match. Incoming rows with a zero or
                        // negative OID are always queued for insert.
                        var ObjBase = ListaBase.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                        // Both dates are cut to whole seconds by a "G" round trip before they are
                        // converted to UTC, so equal values favour the incoming row.
                        var DataBase = ObjBase != null ? DateTime.Parse(DateTime.Parse(ObjBase.SYNC_DATE).ToString("G")).ToUniversalTime() : DateTime.MinValue;
                        var DataNova = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        // An incoming row that is older than the stored one is dropped without any
                        // message.
                        if (ObjBase != null && DataBase <= DataNova)
                        {
                            // The stored row's ID goes onto the incoming object before it is
                            // queued for UpdateAll.
                            Obj.ID = ObjBase.ID;
                            update.Add(Obj);
                        }
                        else if (ObjBase == null)
                            insert.Add(Obj);
                    }

                    TemporalidadeRepository.InsertAll(insert);
                    TemporalidadeRepository.UpdateAll(update);

                    // Deletes come last and run only when the table already had rows, so on a
                    // first load the "D" entries are not applied. Because they follow the updates,
                    // a batch that holds both a normal entry and a "D" entry for one OID ends with
                    // that row deleted.
                    foreach (var Obj in ListDel)
                        db.Execute("DELETE FROM Temporalidade WHERE OID = ?", Obj.OID);
                }
            }
            catch (Exception ex)
            {
                // Wraps the failure with the method and class labels, keeping only the inner
                // message.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: TemporalidadeReposi <br/> " + ex.Message);
            }
        }

        public static int UpdateAll(List<Temporalidade> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Returns the connection's count. A null or empty list returns 0 at once.
                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<Temporalidade> list)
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
