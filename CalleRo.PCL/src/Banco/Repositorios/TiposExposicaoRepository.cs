/*
 * Keeps the local TiposExposicao table and folds server batches into it. The merge first deletes
 * the rows named by "D" entries, then reads all remaining rows, and then inserts unknown OIDs or
 * overwrites rows whose SYNC_DATE is not newer than the incoming one. Get returns only rows with
 * GCRecord equal to 0.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class TiposExposicaoRepository
    {
        private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static int DeleteAll()
        {
            var sql = "DELETE FROM TiposExposicao";
            // Removes every row and returns how many the connection reports as deleted.
            var sql1 = db.Execute(sql);
            return sql1;
        }

        public static List<TiposExposicao> Get()
        {
            // Rows with a non-zero GCRecord are excluded here, but the merge below still sees
            // them.
            var TiposExposicaoList = db.Table<TiposExposicao>().Where(a => a.GCRecord == 0).ToList();
            return TiposExposicaoList;
        }

        /// <summary>
        /// Merges server TiposExposicao rows: inserts unknown OIDs and overwrites local rows that
        /// are not newer. "D" rows delete the local row with their OID.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<TiposExposicao> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var ListNoDel = Lista.Where(x => x.Acao != "D").ToList();
                var ListDel = Lista.Where(x => x.Acao == "D").ToList();
                // Deletions run before the table is read, so a deleted OID that also comes as a
                // non-"D" row is inserted again as new.
                foreach (var Obj in ListDel)
                    db.Execute("DELETE FROM TiposExposicao WHERE OID = ?", Obj.OID);

                var ListaBase = db.Table<TiposExposicao>().ToList();
                var insert = new List<TiposExposicao>();
                var update = new List<TiposExposicao>();


                // An empty table means a first load, so the whole non-deleted batch is
                // inserted as-is.
                if (ListaBase == null || ListaBase.Count() <= 0)
                    TiposExposicaoRepository.InsertAll(ListNoDel);
                else
                {
                    foreach (var Obj in ListNoDel)
                    {
                        // A match requires a positive OID among all local rows, soft-deleted
                        // ones included.
                        var ObjBase = ListaBase.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                        // The "G" round trip cuts both dates to whole seconds. For example,
                        // 14:20:09.8 and 14:20:09.3 compare as equal, and the incoming row is
                        // kept.
                        var DataBase = ObjBase != null ? DateTime.Parse(DateTime.Parse(ObjBase.SYNC_DATE).ToString("G")).ToUniversalTime() : DateTime.MinValue;
                        var DataNova = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        // A stored row with a later date is left untouched, and the incoming row
                        // is discarded.
                        if (ObjBase != null && DataBase <= DataNova)
                        {
                            // The incoming object takes over the local row's ID before it is
                            // queued for UpdateAll.
                            Obj.ID = ObjBase.ID;
                            update.Add(Obj);
                        }
                        else if (ObjBase == null)
                            insert.Add(Obj);
                    }

                    // Inserts go first, then updates. An empty list skips its call.
                    TiposExposicaoRepository.InsertAll(insert);
                    TiposExposicaoRepository.UpdateAll(update);
                }
            }
            catch (Exception ex)
            {
                // Only the message of the original exception survives, after the method and class
                // labels.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: TipoExposicaoRepository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<TiposExposicao> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Returns the connection's insert count. A null or empty list returns 0 without a
                // call.
                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int UpdateAll(List<TiposExposicao> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Returns the connection's update count. A null or empty list returns 0 without a
                // call.
                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }
    }
}
