/*
 * Stores TarefaWCM rows locally and merges rows received from sync into them. An incoming row is
 * matched to a local row in one of two ways: by Tarefa once the local row holds a real value, or
 * by MobileID while the local Tarefa is still "0". The second way lets a row created on the device
 * receive its Tarefa from the incoming copy. InserirOuAtualizarSinc reads the whole table via Get,
 * compares SYNC_DATE values to the second, and dispatches to InsertAll, Insert, AtualizarPorID,
 * AtualizarPorMobileID and DeletarPorID. The StatusRegistro it receives is written into the
 * Registro column of updated rows, and every method uses one static connection from ConexaoSQLite.
 */
using System.Collections.Generic;
using SQLite.Net;
using CalleRo.Domain.Entidades;
using System;
using CalleRo.Domain.Enums;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class TarefaWCMRepository
    {
        #region Atributos
        /// <summary>
        /// Read from ConexaoSQLite.db once, on first use of the class, and used by every method in
        /// this repository.
        /// </summary>
        private static SQLiteConnection db = ConexaoSQLite.db;
        #endregion

        #region Métodos

        /// <summary>
        /// A null task is ignored, and a non-positive IDTarefaWCM is treated as not yet stored.
        /// </summary>
        public static void InserirOuAtualizar(TarefaWCM Tarefa)
        {

            if (Tarefa == null) return;
            if (Tarefa.IDTarefaWCM <= 0)
            {
                Insert(Tarefa);
            }

            // This is a separate check rather than an else, so it reads IDTarefaWCM as it stands
            // after Insert has run.
            if (Tarefa.IDTarefaWCM > 0)
            {
                Update(Tarefa);
            }
        }


        /// <summary>
        /// Looks up by the Tarefa column and returns the first match, or null.
        /// </summary>
        public static TarefaWCM RetornarPorOID(string Tarefa)
        {
            return db.Table<TarefaWCM>().Where(x => x.Tarefa == Tarefa).FirstOrDefault();

        }

        /// <summary>
        /// Every row whose Acao is not "D", including a null Acao, is treated as insert-or-update.
        /// A null list does nothing.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<TarefaWCM> Lista, StatusRegistro Status)
        {
            try
            {
                if (Lista == null) return;
                List<TarefaWCM> LstIU = Lista.Where(x => x.Acao != "D").ToList();
                List<TarefaWCM> LstD = Lista.Where(x => x.Acao == "D").ToList();
                List<TarefaWCM> Lst = Get();
                // An empty local table takes every non-D row in one transactional InsertAll with
                // no date comparison, and deletions are skipped in this branch.
                if (Lst == null || Lst.Count() <= 0)
                {
                    InsertAll(LstIU);

                }
                else
                {
                    foreach (TarefaWCM Obj in LstIU)
                    {
                        // Local rows whose Tarefa is "" or "0" never match here. The next line
                        // finds a row by MobileID only when its Tarefa is exactly "0" and its
                        // MobileID is not empty.
                        TarefaWCM TarefaWcm = Lst.Where(x => x.Tarefa == Obj.Tarefa && x.Tarefa != "" && x.Tarefa != "0").FirstOrDefault();
                        TarefaWCM TarefaWcmMobile = Lst.Where(x => x.MobileID == Obj.MobileID && !String.IsNullOrEmpty(x.MobileID) && x.Tarefa == "0").FirstOrDefault();

                        // Dates are rebuilt from their parts down to whole seconds and tagged UTC
                        // without any time-zone conversion, so differences below one second are
                        // ignored in the comparisons below.
                        var ObjData = new DateTime(Obj.SYNC_DATE.Year, Obj.SYNC_DATE.Month, Obj.SYNC_DATE.Day, Obj.SYNC_DATE.Hour, Obj.SYNC_DATE.Minute, Obj.SYNC_DATE.Second, DateTimeKind.Utc);
                        var TarefaWcmData = new DateTime();
                        var TarefaWcmMobileData = new DateTime();
                        // Only one local date is filled in; when a Tarefa match exists, the mobile
                        // date stays at DateTime.MinValue.
                        if (TarefaWcm != null)
                            TarefaWcmData = new DateTime(TarefaWcm.SYNC_DATE.Year, TarefaWcm.SYNC_DATE.Month, TarefaWcm.SYNC_DATE.Day, TarefaWcm.SYNC_DATE.Hour, TarefaWcm.SYNC_DATE.Minute, TarefaWcm.SYNC_DATE.Second, DateTimeKind.Utc);
                        else if (TarefaWcmMobile != null)
                            TarefaWcmMobileData = new DateTime(TarefaWcmMobile.SYNC_DATE.Year, TarefaWcmMobile.SYNC_DATE.Month, TarefaWcmMobile.SYNC_DATE.Day, TarefaWcmMobile.SYNC_DATE.Hour, TarefaWcmMobile.SYNC_DATE.Minute, TarefaWcmMobile.SYNC_DATE.Second, DateTimeKind.Utc);
                        if (TarefaWcm != null && TarefaWcmData <= ObjData)
                            AtualizarPorID(Obj, Status);
                        // Example: take an incoming row with Tarefa "57" and MobileID "abc", and a
                        // local row with Tarefa "0" and MobileID "abc". There is no Tarefa match,
                        // the MobileID match is found, and AtualizarPorMobileID writes "57" into
                        // the local row. When both matches exist, the MinValue mobile date makes
                        // this condition true as well. Insert happens only when neither match
                        // exists, and local rows with a later date stay as they are.
                        if (TarefaWcmMobile != null && TarefaWcmMobileData <= ObjData)
                            AtualizarPorMobileID(Obj, Status);
                        else if (TarefaWcm == null && TarefaWcmMobile == null)
                            Insert(Obj);
                    }

                    DeletarPorID(LstD);
                }
            }
            catch (Exception e)
            {
                // The original message is appended after the method and class names; the inner
                // exception itself is not attached.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: TarefaWCMRepository <br/> " + e.Message);
            }
        }

        public static void AtualizarPorID(TarefaWCM Obj, StatusRegistro Status)
        {
            try
            {
                if (Obj == null) return;
                // Matches on Tarefa and overwrites MobileID with the incoming value. Registro
                // receives the Status argument rather than a field of Obj.
                db.Execute("Update TarefaWCM set RiscoTotalAntes = ?, MaiorRiscoAntes = ?, RiscoTotalDepois = ?, MaiorRiscoDepois = ?, PercentualMelhoria = ?, Motivo = ?, ReferenciaRiscoLegal = ?, DescricaoMedidasControle = ?, PlanoAcao = ?, MobileID = ?, SYNC_DATE = ?, Acao = ?, Registro = ?, UsuarioAlteracao = ? where Tarefa = ?",
                  Obj.RiscoTotalAntes,
                  Obj.MaiorRiscoAntes,
                  Obj.RiscoTotalDepois,
                  Obj.MaiorRiscoDepois,
                  Obj.PercentualMelhoria,
                  Obj.Motivo,
                  Obj.ReferenciaRiscoLegal,
                  Obj.DescricaoMedidasControle,
                  Obj.PlanoAcao,
                  Obj.MobileID,
                  Obj.SYNC_DATE,
                  Obj.Acao,
                  Status,
                  Obj.UsuarioAlteracao,
                  Obj.Tarefa
                  );
            }
            catch (Exception e)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: TarefaWCMRepository <br/> " + e.Message);

            }
        }

        public static void AtualizarPorMobileID(TarefaWCM Obj, StatusRegistro Status)
        {
            try
            {
                if (Obj == null) return;
                // Mirrors AtualizarPorID but is keyed on MobileID, so this statement writes the
                // incoming Tarefa into a row created on the device.
                db.Execute("Update TarefaWCM set RiscoTotalAntes = ?, MaiorRiscoAntes = ?, RiscoTotalDepois = ?, MaiorRiscoDepois = ?, PercentualMelhoria = ?, Motivo = ?, ReferenciaRiscoLegal = ?, DescricaoMedidasControle = ?, PlanoAcao = ?, Tarefa = ?, SYNC_DATE = ?, Acao = ?, Registro = ?, UsuarioAlteracao = ? where MobileID = ?",
                  Obj.RiscoTotalAntes,
                  Obj.MaiorRiscoAntes,
                  Obj.RiscoTotalDepois,
                  Obj.MaiorRiscoDepois,
                  Obj.PercentualMelhoria,
                  Obj.Motivo,
                  Obj.ReferenciaRiscoLegal,
                  Obj.DescricaoMedidasControle,
                  Obj.PlanoAcao,
                  Obj.Tarefa,
                  Obj.SYNC_DATE,
                  Obj.Acao,
                  Status,
                  Obj.UsuarioAlteracao,
                  Obj.MobileID
                  );
            }
            catch (Exception e)
            {
                throw new Exception("Método: AtualizarPorMobileID <br/> Classe: TarefaWCMRepository <br/> " + e.Message);

            }
        }

        public static void DeletarPorID(List<TarefaWCM> Lista)
        {
            try
            {
                if (Lista == null) return;
                // Each deletion is keyed on Tarefa alone, with one statement per item.
                foreach (TarefaWCM Obj in Lista)
                    db.Execute("Delete from TarefaWCM where Tarefa = ?", Obj.Tarefa);
            }
            catch (Exception e)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: TarefaWCMRepository <br/> " + e.Message);
            }
        }

        public static int UpdateAll(List<TarefaWCM> list)
        {
            try
            {
                // Null or empty input returns 0 with no database call. Otherwise the whole list is
                // updated in one transaction, and the count comes from SQLite.Net.
                if (list == null || list.Count == 0)
                    return 0;
                return db.UpdateAll(list, true);

            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        public static int InsertAll(List<TarefaWCM> list)
        {
            try
            {
                // Uses the same guard and single transaction as UpdateAll, here for inserts.
                if (list == null || list.Count == 0)
                    return 0;
                return db.InsertAll(list, true);
            }
            catch (Exception e)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + e.Message);
            }

        }
        public static List<TarefaWCM> Get()
        {
            return db.Table<TarefaWCM>().ToList();
        }
        #endregion
        #region Write

        public static int Insert(TarefaWCM entity)
        {
            // Null returns 0 instead of reaching the database.
            if (entity == null) return 0;
            return db.Insert(entity);
        }

        public static int Update(TarefaWCM entity)
        {
            // Has no null guard; the row is matched by the entity's primary key as SQLite.Net
            // defines it.
            return db.Update(entity);
        }
        #endregion
    }
}
