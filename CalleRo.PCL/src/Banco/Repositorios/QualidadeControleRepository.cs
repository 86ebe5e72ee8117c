/*
 * Keeps the local SQLite table of QualidadesControle in step with server batches and answers
 * lookups from it. Every method shares one connection, taken from ConexaoSQLite when the class is
 * first used. InserirOuAtualizarSinc first deletes the rows flagged "D". It then reads the table
 * through Get and sorts the remaining rows into new and changed ones, which it hands to InsertAll
 * and UpdateAll.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class QualidadeControleRepository
    {
        /// <summary>
        /// Read once from ConexaoSQLite.db when the class initializes, so a later reassignment of
        /// that member is not seen here.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        /// <summary>
        /// Matches on OID, not ID, and returns null when no row has that OID.
        /// </summary>
        public static QualidadesControle GetQualidadeById(int qualidadeId)
        {
            var Qualidade = db.Table<QualidadesControle>().Where(q => q.OID == qualidadeId).FirstOrDefault();

            return Qualidade;
        }

        /// <summary>
        /// Returns the number of rows removed, 0 when the table was already empty.
        /// </summary>
        public static int DeleteAll()
        {
            var Deleted = db.Execute("DELETE FROM QualidadesControle");
            return Deleted;
        }

        /// <summary>
        /// Merges a server batch: rows marked "D" delete their local row, unknown OIDs are
        /// inserted, and known OIDs are updated only when the server SYNC_DATE is the same as or
        /// later than the local one.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<QualidadesControle> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // Rows with Acao "D" are not merged; their local copies are deleted by OID.
                List<QualidadesControle> ListaNovos = Lista.Where(x => x.Acao != "D").ToList();
                foreach (var Obj in Lista.Where(x => x.Acao == "D"))
                    db.Execute("DELETE FROM QualidadesControle WHERE OID = ?", Obj.OID);
                // Read after the deletes, so an OID deleted above no longer matches and is
                // inserted again if the batch also carries it without "D".
                List<QualidadesControle> Existentes = QualidadeControleRepository.Get();

                List<QualidadesControle> Insert = new List<QualidadesControle>();
                List<QualidadesControle> Update = new List<QualidadesControle>();
                // On an empty table every non-"D" row is inserted as received, with no OID
                // matching and no SYNC_DATE parsing.
                if (Existentes == null || Existentes.Count() <= 0)
                {
                    QualidadeControleRepository.InsertAll(ListaNovos);
                }
                else
                {
                    foreach (var Obj in ListaNovos)
                    {
                        // An incoming OID of 0 or less never matches, so such a row is always
                        // queued for insert.
                        QualidadesControle Db = Existentes.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Each timestamp is parsed, written with the "G" format and parsed again
                        // before conversion to UTC, so both sides are compared only at the
                        // precision "G" keeps; a missing row gets DateTime's default value.
                        DateTime DateTimeBanco = Db == null ? new DateTime() : DateTime.Parse(DateTime.Parse(Db.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // Parsed even for rows headed for insert, so one unparseable SYNC_DATE
                        // makes the whole batch throw.
                        DateTime DateTimeBack = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // Example: a stored 10:00 against an incoming 10:00 or later gives an
                        // update; an incoming 09:59 fits neither branch and the row is dropped.
                        if (Db != null && (DateTimeBanco <= DateTimeBack))
                        {
                            // The stored row's ID is put on the incoming object so UpdateAll
                            // writes it over that row.
                            Obj.ID = Db.ID;
                            Update.Add(Obj);
                        }
                        else if (Db == null)
                        {
                            Insert.Add(Obj);
                        }
                    }

                    QualidadeControleRepository.InsertAll(Insert);
                    QualidadeControleRepository.UpdateAll(Update);
                }
            }
            catch (Exception ex)
            {
                // Only the message is carried on; the original exception type and stack trace are
                // lost.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: QualidadeControleRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// A null or empty list returns 0 without touching the database; otherwise the count from
        /// db.UpdateAll is returned.
        /// </summary>
        public static int UpdateAll(List<QualidadesControle> list)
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
        /// Same guard as UpdateAll: null or empty gives 0, otherwise the count from db.InsertAll.
        /// </summary>
        public static int InsertAll(List<QualidadesControle> list)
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

        /// <summary>
        /// Returns every stored row with no filter; the merge above uses it as its set of existing
        /// rows.
        /// </summary>
        public static List<QualidadesControle> Get()
        {
            var query = db.Table<QualidadesControle>().ToList();

            return query;
        }
    }
}
