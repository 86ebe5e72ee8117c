/*
 * Stores the options chosen in WCM assessments (WCMVariavelAssessment rows) locally and reconciles
 * them with sync batches. A row is identified either by a server OID or, while it has none, by a
 * MobileID. The sync path matches incoming items on OID first, then on MobileID. Updating by
 * MobileID writes the server OID into the local row, so later syncs can match it by OID.
 * InserirOuAtualizar applies edits made on the device, RetornarPorAssessment reads them back, and
 * all methods share the connection in db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;

using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;

namespace CalleRo.PCL.Banco.Repositorios.AssessmentWCM
{
    public static class WCMAssessmentOpcaoRepository
    {
        #region Variaveis
        static SQLiteConnection db = ConexaoSQLite.db;
        #endregion

        public static void InserirOuAtualizar(List<WCMVariavelAssessment> Lista)
        {
            if (Lista == null || Lista.Count <= 0)
                return;

            // OIDOpcao <= 0 marks an option not yet stored, and it is inserted only when Opcao >
            // 0. An item with both values at 0 or below falls into neither list and is dropped.
            // Items with OIDOpcao > 0 go to UpdateAll.
            List<WCMVariavelAssessment> ListaInsert = Lista.Where(x => x.OIDOpcao <= 0 && x.Opcao > 0).ToList();
            List<WCMVariavelAssessment> ListaUpdate = Lista.Where(x => x.OIDOpcao > 0).ToList();

            InsertAll(ListaInsert);
            UpdateAll(ListaUpdate);
        }

        public static List<CalleRo.Domain.Entidades.WCMVariavelAssessment> RetornarPorAssessment(string OID, string Mobile)
        {
            // The string "0" means the assessment has no server id, so the lookup falls back to
            // the mobile id; both searches compare against the Assessment column. With OID "0" and
            // an empty Mobile, the method returns null, not an empty list.
            if (OID != "0")
                return db.Table<CalleRo.Domain.Entidades.WCMVariavelAssessment>().Where(y => y.Assessment == OID).ToList();
            if (!string.IsNullOrEmpty(Mobile))
                return db.Table<CalleRo.Domain.Entidades.WCMVariavelAssessment>().Where(y => y.Assessment == Mobile).ToList();
            return null;
        }

        public static void InserirOuAtualizarSinc(List<WCMVariavelAssessment> Lista)
        {
            try
            {
                if (Lista == null)
                    return;

                // Any Acao other than "D", including null, is treated as insert or update.
                List<WCMVariavelAssessment> ListaInsertUpdate = Lista.Where(x => x.Acao != "D").ToList();
                List<WCMVariavelAssessment> ListaDelete = Lista.Where(x => x.Acao == "D").ToList();

                List<WCMVariavelAssessment> ListaSelect = Get();

                if (ListaSelect == null || ListaSelect.Count() <= 0)
                    InsertAll(ListaInsertUpdate);
                else
                {
                    foreach (var Obj in ListaInsertUpdate)
                    {
                        // Only local rows with a positive OID can match by OID. Only rows still
                        // without one (OID <= 0) and with a non-empty MobileID can match by
                        // MobileID.
                        WCMVariavelAssessment ObjByID = ListaSelect.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                        WCMVariavelAssessment ObjByMobileID = ListaSelect.Where(x => x.MobileID == Obj.MobileID && !string.IsNullOrEmpty(x.MobileID) && x.OID <= 0).FirstOrDefault();
                        DateTime ObjSync, ObjID, ObjMobileID;
                        // The "G" round trip truncates the dates to whole seconds before
                        // comparison; for example, 14:30:10.900 becomes 14:30:10.
                        ObjSync = DateTime.Parse(Obj.SYNC_DATE.ToString("G"));
                        ObjSync = ObjSync.ToUniversalTime();
                        ObjID = new DateTime();
                        ObjMobileID = new DateTime();

                        if (ObjByID != null)
                        {
                            ObjID = DateTime.Parse(ObjByID.SYNC_DATE.ToString("G"));
                            ObjID = ObjID.ToUniversalTime();
                        }
                        else if (ObjByMobileID != null)
                        {
                            ObjMobileID = DateTime.Parse(ObjByMobileID.SYNC_DATE.ToString("G"));
                            ObjMobileID = ObjMobileID.ToUniversalTime();
                        }

                        // A matched row is overwritten only when its local date is not later than
                        // the incoming one. When neither key matches, the item is inserted.
                        if (ObjByID != null && ObjID <= ObjSync)
                            AtualizarPorID(Obj);
                        if (ObjByMobileID != null && ObjMobileID <= ObjSync)
                            AtualizarPorMobileID(Obj);
                        else if (ObjByID == null && ObjByMobileID == null)
                            Insert(Obj);
                    }
                    // Deletion uses OID only, so a row known locally just by its MobileID is not
                    // removed here.
                    DeletarPorID(ListaDelete);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: WCMAssessmentOpcaoRepository <br/> " + ex.Message);
            }
        }

        public static void AtualizarPorID(WCMVariavelAssessment Obj)
        {
            try
            {
                if (Obj == null)
                    return;
                // Registro is set to StatusRegistro.Processado whatever the incoming object holds,
                // and MobileID is overwritten from the incoming item.
                db.Execute(
                    @"Update WCMVariavelAssessment
                    set Assessment = ?,
                    Opcao = ?,
                    MobileID = ?,
                    SYNC_DATE = ?, 
                    Acao = ?,
                    Registro = ?,
                    Antes = ?,
                    Depois = ?
                    where OID = ?", Obj.Assessment, Obj.Opcao, Obj.MobileID, Obj.SYNC_DATE, Obj.Acao, StatusRegistro.Processado, Obj.Antes, Obj.Depois, Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorID <br/> Classe: WCMAssessmentOpcaoRepository <br/> " + ex.Message);
            }
        }

        public static void AtualizarPorMobileID(WCMVariavelAssessment Obj)
        {
            try
            {
                if (Obj == null)
                    return;
                // Locates the row by MobileID and writes the incoming OID into it. Once that OID
                // is positive, the OID match in InserirOuAtualizarSinc can find the row next time.
                db.Execute(
                     @"Update WCMVariavelAssessment
                    set Assessment = ?,
                    Opcao = ?,
                    OID = ?,
                    SYNC_DATE = ?, 
                    Acao = ?,
                    Registro = ?,
                    Antes = ?,
                    Depois = ?
                    where MobileID = ?", Obj.Assessment, Obj.Opcao, Obj.OID, Obj.SYNC_DATE, Obj.Acao, StatusRegistro.Processado, Obj.Antes, Obj.Depois, Obj.MobileID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: AtualizarPorMobileID <br/> Classe: WCMAssessmentOpcaoRepository <br/> " + ex.Message);
            }
        }

        public static void DeletarPorID(List<WCMVariavelAssessment> Lista)
        {
            try
            {
                if (Lista == null)
                    return;
                foreach (var Obj in Lista)
                    db.Execute("Delete from WCMVariavelAssessment where OID = ?", Obj.OID);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarPorID <br/> Classe: WCMAssessmentOpcaoRepository <br/> " + ex.Message);
            }
        }

        #region Métodos Padrões
        public static int UpdateAll(List<WCMVariavelAssessment> list)
        {
            try
            {
                // Null or empty lists return 0 without a database call, so InserirOuAtualizar can
                // pass empty filtered lists.
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<WCMVariavelAssessment> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        public static List<WCMVariavelAssessment> Get()
        {
            // Reads the whole table; the sync loop searches this in-memory list for each incoming
            // item.
            return db.Table<WCMVariavelAssessment>().ToList();
        }

        public static int Insert(WCMVariavelAssessment entity)
        {
            // There is no try block, so errors here surface without the method-and-class message.
            return db.Insert(entity);
        }
        #endregion
    }
}
