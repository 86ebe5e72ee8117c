/*
 * Stores Severidade rows from server batches in the local SQLite table and reads them back, with
 * Get hiding rows whose GCRecord is non-zero. One connection, read from ConexaoSQLite when the
 * class initializes, backs every method. InserirOuAtualizarSinc deletes rows flagged "D", loads
 * the whole table unfiltered, and then sends unmatched rows to InsertAll and newer matched rows to
 * UpdateAll.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class SeveridadeRepository
    {
        /// <summary>
        /// Captured once on type initialization, so every method uses the same connection object.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        /// <summary>
        /// Unlike Get, no GCRecord filter is applied, so a row with a non-zero GCRecord can still
        /// be returned; null when the OID is absent.
        /// </summary>
        public static Severidade GetById(int severidadeId)
        {
            var severidade = db.Table<Severidade>().Where(s => s.OID == severidadeId).FirstOrDefault();

            return severidade;
        }

        /// <summary>
        /// The value is the count of rows the DELETE removed.
        /// </summary>
        public static int DeleteAll()
        {
            var Deleted = db.Execute("DELETE FROM Severidade");
            return Deleted;
        }

        /// <summary>
        /// Only rows with GCRecord equal to 0 are returned.
        /// </summary>
        public static List<Severidade> Get()
        {
            var Query = db.Table<Severidade>().Where(a => a.GCRecord == 0 ).ToList();
            return Query;
        }

        /// <summary>
        /// Same merge rule as the other repositories: "D" rows are deleted, unknown OIDs are
        /// inserted, and an update happens only when the server SYNC_DATE is not older.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Severidade> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                List<Severidade> ListaNovos = Lista.Where(x => x.Acao != "D").ToList();
                foreach (var Obj in Lista.Where(x => x.Acao == "D"))
                    db.Execute("DELETE FROM Severidade WHERE OID = ?", Obj.OID);
                // Existing rows are all stored rows, so a stored row with a non-zero GCRecord
                // still counts as a match.
                List<Severidade> Existentes = db.Table<Severidade>().ToList();

                List<Severidade> Insert = new List<Severidade>();
                List<Severidade> Update = new List<Severidade>();
                // With nothing stored, all non-"D" rows are inserted directly and no SYNC_DATE is
                // parsed.
                if (Existentes == null || Existentes.Count() <= 0)
                {
                    SeveridadeRepository.InsertAll(ListaNovos);
                }
                else
                {
                    foreach (var Obj in ListaNovos)
                    {
                        // Requires OID > 0, so rows with OID 0 or negative are always treated as
                        // new.
                        Severidade Db = Existentes.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Both dates pass through parse, "G" format and parse again before UTC
                        // conversion; with no stored row this side is DateTime's default and is
                        // not used.
                        DateTime DateTimeBanco = Db == null ? new DateTime() : DateTime.Parse(DateTime.Parse(Db.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // Parsed for every incoming row, so a malformed SYNC_DATE on a new row
                        // still aborts the batch.
                        DateTime DateTimeBack = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // Equal timestamps count as an update; a stored row newer than the
                        // incoming one leaves the incoming row unused.
                        if (Db != null && (DateTimeBanco <= DateTimeBack))
                        {
                            // Gives the incoming object the local ID so the update lands on the
                            // row already stored.
                            Obj.ID = Db.ID;
                            Update.Add(Obj);
                        }
                        else if (Db == null)
                        {
                            Insert.Add(Obj);
                        }
                    }

                    SeveridadeRepository.InsertAll(Insert);
                    SeveridadeRepository.UpdateAll(Update);
                }
            }
            catch (Exception ex)
            {
                // The rethrown exception keeps only the message text, not the inner exception.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: SeveridadeRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 for null or empty input, otherwise what db.UpdateAll reports.
        /// </summary>
        public static int UpdateAll(List<Severidade> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;
                else
                {
                    var Linhas = db.UpdateAll(list);
                    return Linhas;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 for null or empty input, otherwise what db.InsertAll reports.
        /// </summary>
        public static int InsertAll(List<Severidade> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;
                else
                {
                    var Linhas = db.InsertAll(list);
                    return Linhas;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }
    }
}
