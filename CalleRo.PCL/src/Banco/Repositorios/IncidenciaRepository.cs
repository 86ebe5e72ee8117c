/*
 * Holds the local Incidencia table and merges server batches into it. InserirOuAtualizarSinc first
 * applies the "D" deletions and then reads the remaining rows. It sorts each incoming row into an
 * insert list or an update list by OID and SYNC_DATE, and writes both lists through InsertAll and
 * UpdateAll. Get returns only rows whose GCRecord is 0, while the merge works on all rows.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class IncidenciaRepository
    {
        private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static int DeleteAll()
        {
            var sql = "DELETE FROM Incidencia";
            // Clears the whole table and returns the number of rows the connection reports as
            // removed.
            var sql1 = db.Execute(sql);
            return sql1;
        }

        public static List<Incidencia> Get()
        {
            // Rows with a non-zero GCRecord are left out of the result.
            var IncidenciaList = db.Table<Incidencia>().Where(a => a.GCRecord == 0).ToList();
            return IncidenciaList;
        }

        /// <summary>
        /// Merges a server batch into the local Incidencia table. A null or empty batch does
        /// nothing. Rows flagged "D" delete the local row with their OID.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Incidencia> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var ListNoDel = Lista.Where(x => x.Acao != "D").ToList();
                var ListDel = Lista.Where(x => x.Acao == "D").ToList();
                // Deleting before ListaBase is read means a deleted OID cannot match below. If the
                // same OID also comes as a non-"D" row, that row is inserted again.
                foreach (var Obj in ListDel)
                    db.Execute("DELETE FROM Incidencia WHERE OID = ?", Obj.OID);

                var ListaBase = db.Table<Incidencia>().ToList();
                var insert = new List<Incidencia>();
                var update = new List<Incidencia>();

                // When no local rows exist, every non-"D" row is inserted with no OID
                // matching and no date checks.
                if (ListaBase == null || ListaBase.Count() <= 0)
                    IncidenciaRepository.InsertAll(ListNoDel);
                else
                {
                    foreach (var Obj in ListNoDel)
                    {
                        // Rows whose OID is zero or negative never match, so they are always
                        // inserted as new. A match is searched among all rows, soft-deleted included.
                        var ObjBase = ListaBase.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                        // Parsing SYNC_DATE, formatting it with "G" and parsing it again cuts it
                        // to whole seconds in the current culture. For example, 08:00:05.9 and
                        // 08:00:05.1 become equal, and the incoming row wins the tie.
                        var DataBase = ObjBase != null ? DateTime.Parse(DateTime.Parse(ObjBase.SYNC_DATE).ToString("G")).ToUniversalTime() : DateTime.MinValue;
                        var DataNova = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        // A stored row that is newer than the incoming one goes into neither list
                        // and stays as it is.
                        if (ObjBase != null && DataBase <= DataNova)
                        {
                            // Carries the local row's ID into the object that is handed to
                            // UpdateAll.
                            Obj.ID = ObjBase.ID;
                            update.Add(Obj);
                        }
                        else if(ObjBase == null)
                            insert.Add(Obj);
                    }

                    // Inserts run before updates. Each call returns 0 without a database call when
                    // its list is empty.
                    IncidenciaRepository.InsertAll(insert);
                    IncidenciaRepository.UpdateAll(update);
                }
            }
            catch (Exception ex)
            {
                // The original exception is reduced to its message, with the method and class
                // names in front.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: IncidenciaRepository <br/> " + ex.Message);
            }
        }

        public static int UpdateAll(List<Incidencia> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<Incidencia> list)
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
