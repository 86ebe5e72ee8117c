/*
 * Saves WCMAssessment rows through one shared SQLite connection, either as a plain batch or as a
 * sync merge. InserirOuAtualizarSinc splits the incoming batch by Acao. It matches each remaining
 * item to a local row by server OID or by MobileID, overwrites the match when the incoming
 * SYNC_DATE is not older, inserts unmatched items and then deletes the "D" items by OID. All
 * methods but Insert wrap failures in a new Exception whose message prefixes method and class
 * names separated by "<br/>".
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class AssessmentRepository
    {
        /// <summary>
        /// Taken from ConexaoSQLite.db once, when the class is first used, and shared by every
        /// method here.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        #region CRUD

        public static void InserirOuAtualizar(List<WCMAssessment> Lista)
        {
            try
            {
                // A null or empty batch returns without touching the database.
                if (Lista == null || Lista.Count() <= 0) { return; }

                // A row whose OIDWCMAssessment is zero or negative counts as new. A positive value
                // sends it to UpdateAll, which the library applies by primary key.
                List<WCMAssessment> ListaInserir = Lista.Where(x => x.OIDWCMAssessment <= 0).ToList();

                List<WCMAssessment> ListaAtualizar = Lista.Where(x => x.OIDWCMAssessment > 0).ToList();

                InsertAll(ListaInserir);

                UpdateAll(ListaAtualizar);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizar <br/> Classe: AuxiliarRepository <br/> " + ex.Message);
            }
        }

        public static void InserirOuAtualizarSinc(List<WCMAssessment> Lista)
        {
            try
            {
                if (Lista == null) { return; }

                // A null Acao is not "D", so such items land in the insert/update list.
                List<WCMAssessment> ListaInserirAtualizar = Lista.Where(x => x.Acao != "D").ToList();
                List<WCMAssessment> ListaDeletar = Lista.Where(x => x.Acao == "D").ToList();

                // When the local table is empty, the non-delete items are bulk inserted with no
                // matching, and the delete list is skipped entirely.
                if (db.Table<WCMAssessment>().FirstOrDefault() == null)
                {
                    InsertAll(ListaInserirAtualizar);
                }
                else
                {
                    foreach (WCMAssessment Obj in ListaInserirAtualizar)
                    {
                        // The OID > 0 filter stops local rows without a server OID from matching
                        // an incoming item whose OID is also zero.
                        WCMAssessment ObjPorID = db.Table<WCMAssessment>().Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Matches by MobileID only rows that have a non-empty MobileID and no
                        // server OID yet, so a row already linked by OID is never picked here.
                        WCMAssessment ObjPorMobileID = db.Table<WCMAssessment>().Where(x => x.MobileID == Obj.MobileID && x.MobileID != null && x.MobileID != "" && x.OID <= 0)
                                                            .FirstOrDefault();

                        // Formatting with "G" and parsing back drops fractional seconds. The value
                        // is then converted to UTC, so comparisons below work at whole-second
                        // precision.
                        DateTime DateSync = DateTime.Parse(Obj.SYNC_DATE.ToString("G")).ToUniversalTime();

                        DateTime DateSyncObjPorID = ObjPorID != null ? DateTime.Parse(ObjPorID.SYNC_DATE.ToString("G")).ToUniversalTime() : new DateTime();

                        // Computed only when there is no OID match. If both lookups hit, this
                        // stays at DateTime's minimum value, so the MobileID check below passes
                        // whatever the local date is.
                        DateTime DateSyncObjPorMobileID = ObjPorID == null && ObjPorMobileID != null ? DateTime.Parse(ObjPorMobileID.SYNC_DATE.ToString("G")).ToUniversalTime() : new DateTime();

                        // The comparison uses less-than-or-equal. A local row at 10:00:05 is
                        // overwritten by an incoming 10:00:05, while a local 10:00:06 is kept.
                        if (ObjPorID != null && DateSyncObjPorID <= DateSync)
                        {
                            AtualizarPorID(Obj);
                        }

                        // This is a separate if, not an else, so one item can trigger both the OID
                        // update and the MobileID update.
                        if (ObjPorMobileID != null && DateSyncObjPorMobileID <= DateSync)
                        {
                            AtualizarPorMobileID(Obj);
                        }
                        else if (ObjPorID == null && ObjPorMobileID == null)
                        {
                            Insert(Obj);
                        }
                    }

                    // Deletions run only in this branch, after all inserts and updates.
                    DeletarPorID(ListaDeletar);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: AssessmentRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Finds the row by OID and overwrites every listed column, MobileID included.
        /// </summary>
        public static void AtualizarPorID(WCMAssessment Obj)
        {
            try
            {
                if (Obj == null) { return; }

                // Registro is always set to StatusRegistro.Processado, whatever the incoming value.
                db.Execute("Update WCMAssessment set " +
                            "MobileID = ?, Tarefa = ?, Perigo = ?, Aplicavel = ?, ProbabilidadeAntes = ?, ProbabilidadeDepois = ?, " +
                            "SeveridadeAntes = ?, SeveridadeDepois = ?, RiscoAntes = ?, RiscoDepois = ?, SYNC_DATE = ?, Acao = ?, Registro = ? where OID = ?",
                            Obj.MobileID, Obj.Tarefa, Obj.Perigo, Obj.Aplicavel, Obj.ProbabilidadeAntes, Obj.ProbabilidadeDepois, Obj.SeveridadeAntes, Obj.SeveridadeDepois,
                            Obj.RiscoAntes, Obj.RiscoDepois, Obj.SYNC_DATE, Obj.Acao, StatusRegistro.Processado, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: AssessmentRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Finds the row by MobileID and writes the incoming OID into it, which links the local row
        /// to its server id. Registro is also forced to Processado.
        /// </summary>
        public static void AtualizarPorMobileID(WCMAssessment Obj)
        {
            try
            {
                if (Obj == null) { return; }

                db.Execute("Update WCMAssessment set " +
                            "OID = ?, Tarefa = ?, Perigo = ?, Aplicavel = ?, ProbabilidadeAntes = ?, ProbabilidadeDepois = ?, " +
                            "SeveridadeAntes = ?, SeveridadeDepois = ?, RiscoAntes = ?, RiscoDepois = ?, SYNC_DATE = ?, Acao = ?, Registro = ? where MobileID = ?",
                            Obj.OID, Obj.Tarefa, Obj.Perigo, Obj.Aplicavel, Obj.ProbabilidadeAntes, Obj.ProbabilidadeDepois, Obj.SeveridadeAntes, Obj.SeveridadeDepois,
                            Obj.RiscoAntes, Obj.RiscoDepois, Obj.SYNC_DATE, Obj.Acao, StatusRegistro.Processado, Obj.MobileID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorMobileID <br/> Classe: AssessmentRepository <br/> " + ex.Message);
            }
        }

        public static void DeletarPorID(List<WCMAssessment> Lista)
        {
            try
            {
                if (Lista == null) { return; }

                foreach (WCMAssessment Obj in Lista)
                {                    
                    // Runs one statement per item, so a failure partway through leaves the earlier
                    // deletions applied unless the caller holds a transaction.
                    db.Execute("Delete from WCMAssessment where OID = ?", Obj.OID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: AssessmentRepository <br/> " + ex.Message);
            }
        }

        public static int UpdateAll(List<WCMAssessment> list)
        {
            try
            {
                // Returns 0 for a null or empty list without calling the library. Otherwise it
                // returns the count from SQLite.Net.
                if (list == null || list.Count == 0) { return 0; }

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<WCMAssessment> list)
        {
            try
            {
                if (list == null || list.Count == 0) { return 0; }

                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Has no try/catch, so library exceptions reach the caller unwrapped.
        /// </summary>
        public static int Insert(WCMAssessment entity)
        {
            return db.Insert(entity);
        }

        #endregion
    }
}
