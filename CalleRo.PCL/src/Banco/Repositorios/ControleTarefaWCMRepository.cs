/*
 * Keeps the local SQLite ControleTarefaAssessment table in step with lists coming from the app and
 * from sync. InserirOuAtualizar sorts rows by IDControleTarefaAssessment into a bulk insert or a
 * bulk update. InserirOuAtualizarSinc checks each incoming row against the stored rows, by OID or
 * MobileID and by SYNC_DATE, and then calls AtualizarPorID, AtualizarPorMobileID, Insert or
 * DeletarPorID. All methods share one static connection, and most of them wrap failures in a new
 * exception that names the method and the class.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class ControleTarefaWCMRepository
    {
        /// <summary>
        /// Read once from ConexaoSQLite.db when the class is first used, and shared by every method
        /// here.
        /// </summary>
        private static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static void InserirOuAtualizar(List<ControleTarefaAssessment> Lista)
        {
            try
            {
                // A null or empty list returns before any database work.
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // A zero or negative IDControleTarefaAssessment marks a row that is not yet
                // stored. For example, IDs {0, 5, -1} send 0 and -1 to InsertAll and 5 to
                // UpdateAll.
                var Local = Lista.Where(x => x.IDControleTarefaAssessment <= 0).ToList();
                var Servidor = Lista.Where(x => x.IDControleTarefaAssessment > 0).ToList();

                InsertAll(Local);
                UpdateAll(Servidor);
            }
            catch (Exception ex)
            {
                // Only the inner message is kept, prefixed with the method and class names and
                // separated by HTML line breaks.
                throw new Exception("Método: InserirOuAtualizar <br/> Classe: ControleTarefaWCMRepository <br/> " + ex.Message);
            }
        }

        public static void InserirOuAtualizarSinc(List<ControleTarefaAssessment> Lista)
        {
            try
            {
                // An empty list is not returned early, but every branch below then writes nothing.
                if (Lista == null)
                    return;

                var ListNoDel = Lista.Where(x => x.Acao != "D").ToList();
                var ListDel = Lista.Where(x => x.Acao == "D").ToList();
                // Reads every stored row once for the whole batch, and the matching below runs in
                // memory.
                var ListaBase = Get();
                // When the table is empty, the non-"D" rows are inserted in bulk and the "D" rows
                // are not applied, because DeletarPorID runs only in the else branch.
                if (ListaBase == null || ListaBase.Count() <= 0)
                    ControleTarefaWCMRepository.InsertAll(ListNoDel);
                else
                {
                    foreach (var Obj in ListNoDel)
                    {
                        // A server match needs a positive stored OID. A device match needs a
                        // non-empty MobileID on a stored row whose OID is not positive.
                        var ObjBase = ListaBase.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                        var ObjBaseMobile = ListaBase.Where(x => x.MobileID == Obj.MobileID && string.IsNullOrEmpty(x.MobileID) == false && x.OID <= 0).FirstOrDefault();
                        // Formatting with "G" and parsing back drops fractions of a second, so
                        // 10:15:30.750 and 10:15:30.200 compare as equal. Both sides then go
                        // through ToUniversalTime in the same way.
                        var DataNova = DateTime.Parse(Obj.SYNC_DATE.ToString("G")).ToUniversalTime();
                        var DataBase = DateTime.MinValue;
                        var DataBaseMobile = DateTime.MinValue;

                        if (ObjBase != null)
                            DataBase = DateTime.Parse(ObjBase.SYNC_DATE.ToString("G")).ToUniversalTime();
                        else if (ObjBaseMobile != null)
                            DataBaseMobile = DateTime.Parse(ObjBaseMobile.SYNC_DATE.ToString("G")).ToUniversalTime();

                        // An equal or newer incoming date wins. If the stored row is newer,
                        // nothing is written for it.
                        if (ObjBase != null && DataBase <= DataNova)
                            AtualizarPorID(Obj);

                        // A row that is found by neither key is inserted as new.
                        if (ObjBaseMobile != null && DataBaseMobile <= DataNova)
                            AtualizarPorMobileID(Obj);
                        else if (ObjBase == null && ObjBaseMobile == null)
                            Insert(Obj);
                    }

                    // Deletions run after all the inserts and updates of the batch.
                    DeletarPorID(ListDel);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: ControleTarefaWCMRepository <br/> " + ex.Message);
            }
        }

        public static void AtualizarPorID(ControleTarefaAssessment Obj)
        {
            try
            {
                if (Obj == null)
                    return;
                // Overwrites the row with the same OID and always sets Registro to Processado,
                // whatever Obj carries. An OID that is not in the table updates zero rows and
                // raises no error.
                var sql = "Update ControleTarefaAssessment set Tarefa = ?, Controle = ?, Antes = ?, Depois = ?, MobileID = ?, SYNC_DATE = ?, Acao = ?, Registro = ? where OID = ?";
                db.Execute(sql, Obj.Tarefa, Obj.Controle, Obj.Antes, Obj.Depois, Obj.MobileID, Obj.SYNC_DATE, Obj.Acao, 
                           CalleRo.Domain.Enums.StatusRegistro.Processado, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: ControleTarefaWCMRepository <br/> " + ex.Message);
            }
        }

        public static void AtualizarPorMobileID(ControleTarefaAssessment Obj)
        {
            try
            {
                if (Obj == null)
                    return;
                // Writes the incoming OID into the row found by MobileID, so a row created on the
                // device gets a positive OID that the OID lookup in InserirOuAtualizarSinc can
                // match on later syncs.
                var sql = "Update ControleTarefaAssessment set Tarefa = ?, Controle = ?, Antes = ?, Depois = ?, OID = ?, SYNC_DATE = ?, Acao = ?, Registro = ? where MobileID = ?";
                db.Execute(sql, Obj.Tarefa, Obj.Controle, Obj.Antes, Obj.Depois, Obj.OID, Obj.SYNC_DATE, Obj.Acao, 
                           CalleRo.Domain.Enums.StatusRegistro.Processado, Obj.MobileID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorMobileID <br/> Classe: ControleTarefaWCMRepository <br/> " + ex.Message);
            }
        }

        public static void DeletarPorID(List<ControleTarefaAssessment> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // Runs one DELETE per item, by OID. An OID that is not in the table changes
                // nothing.
                foreach (var item in Lista)
                {
                    var sql = "Delete from ControleTarefaAssessment where OID = ?";
                    db.Execute(sql, item.OID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: ControleTarefaWCMRepository <br/> " + ex.Message);
            }
        }


        public static int UpdateAll(List<ControleTarefaAssessment> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Returns the count reported by the connection. A null or empty list returns 0
                // without touching it.
                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<ControleTarefaAssessment> list)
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

        public static List<ControleTarefaAssessment> Get()
        {
            // No filter is applied, so InserirOuAtualizarSinc matches against every stored row.
            List<ControleTarefaAssessment> ControleTarefaWCMList = db.Table<ControleTarefaAssessment>().ToList();
            return ControleTarefaWCMList;
        }

        public static int Insert(ControleTarefaAssessment entity)
        {
            // Unlike the other writes, errors here pass up without being wrapped.
            return db.Insert(entity);
        }
    }
}
