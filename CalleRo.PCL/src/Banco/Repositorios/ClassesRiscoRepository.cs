/*
 * Keeps the local ClassesRisco table in step with rows received from a sync. InserOuAtualizarSinc
 * deletes rows flagged "D", then splits the rest into inserts and updates by OID and SYNC_DATE and
 * passes them to InsertAll and UpdateAll. Every method works on the connection held in db.
 * Failures in the sync methods are rethrown as a new Exception whose message names the method and
 * class.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CalleRo.Domain.Entidades;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class ClassesRiscoRepository
    {
        /// <summary>
        /// Read once from ConexaoSQLite.db when the class is first used, so later changes to that
        /// field are not seen here.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;

        public static ClassesRisco GetById(int classeRiscoId)
        {
            return db.Table<ClassesRisco>().Where(c => c.OID == classeRiscoId).FirstOrDefault();
        }

        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM " + "ClassesRisco");
        }
        public static List<ClassesRisco> Get()
        {
            // Only rows whose GCRecord is 0 are returned; GetById does not apply this filter.
            return db.Table<ClassesRisco>().Where(a => a.GCRecord == 0).ToList();
        }

        public static void InserirOuAtualizarSinc(List<ClassesRisco> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var ListaIns = Lista.Where(x => x.Acao != "D").ToList();
                // Rows flagged "D" are only deleted and never reinserted, because ListaIns already
                // left them out.
                foreach (var Obj in Lista.Where(x => x.Acao == "D"))
                    db.Execute("DELETE FROM ClassesRisco WHERE OID = ?", Obj.OID);

                var ListaDados = db.Table<ClassesRisco>().ToList();
                List<ClassesRisco> UpDados = new List<ClassesRisco>();
                List<ClassesRisco> InsDados = new List<ClassesRisco>();

                if (ListaDados == null || ListaDados.Count() <= 0)
                {
                    InsertAll(ListaIns);
                }
                else
                {
                    foreach (var Obj in ListaIns)
                    {
                        // Incoming objects with an OID of 0 or below never match a stored row, so
                        // they are always inserted.
                        var Dado = ListaDados.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                        // Round-tripping through the "G" format drops fractions of a second. For
                        // example, 10:00:00.700 locally and 10:00:00.200 from the server both
                        // become 10:00:00, count as equal, and lead to an update.
                        var GCLOC = Dado != null ? DateTime.Parse(DateTime.Parse(Dado.SYNC_DATE).ToString("G")).ToUniversalTime() : new DateTime();
                        var GCSERV = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        // The server copy wins when it is as new as or newer than the local row.
                        // When the local row is newer, the incoming object is dropped.
                        if (Dado != null && GCLOC <= GCSERV)
                        {
                            Obj.ID = Dado.ID;
                            UpDados.Add(Obj);
                        }
                        else if (Dado == null)
                        {
                            InsDados.Add(Obj);
                        }
                    }
                    InsertAll(InsDados);
                    UpdateAll(UpDados);
                }
            }
            catch (Exception ex)
            {
                // Only the inner message is kept; the original exception is not attached.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: ClassesRiscoRepository <br/> " + ex.Message);
            }
        }

        public static int UpdateAll(List<ClassesRisco> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                // The true argument runs the whole batch in one transaction.
                return db.UpdateAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<ClassesRisco> list)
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
}
