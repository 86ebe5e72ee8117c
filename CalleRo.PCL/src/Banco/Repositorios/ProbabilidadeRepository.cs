/*
 * Static repository for Probabilidade rows over one shared SQLite connection. It reads rows by OID
 * or as the non-soft-deleted set, wipes the table, and merges a sync batch. The merge deletes "D"
 * records first, then reloads the whole local table and splits the remaining records into inserts
 * and updates. Those go through InsertAll and UpdateAll, which return 0 for a null or empty list
 * and rewrap any failure with the method name.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class ProbabilidadeRepository
    {
        /// <summary>
        /// Taken from ConexaoSQLite.db when the class is first used and shared by every method
        /// here.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;

        public static Probabilidade GetById(int probabilidadeId)
        {
            // No GCRecord filter here, unlike Get, so a soft-deleted row is still returned; the
            // result is null when nothing matches.
            var obj = db.Table<Probabilidade>()
                .Where(p => p.OID == probabilidadeId)
                .FirstOrDefault();
            return obj;
        }

        /// <summary>
        /// Removes every row, soft-deleted ones included, and returns the affected-row count from
        /// Execute.
        /// </summary>
        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM Probabilidade");
        }

        public static List<Probabilidade> Get()
        {
            return db.Table<Probabilidade>().Where(a => a.GCRecord == 0).ToList();
        }
        /// <summary>
        /// Records with Acao "D" delete the local row. An incoming record whose local copy is newer is
        /// skipped.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<Probabilidade> Lista) // Não incluir nas Lista o GC = 1, se existir na sua tabela local, atualiza
        {
            try
            {
                if (Lista == null)
                    return;
                if (Lista.Count() <= 0)
                    return;

                List<Probabilidade> ListaInserirAterar = Lista.Where(x => x.Acao != "D").ToList();
                List<Probabilidade> Excluir = Lista.Where(x => x.Acao == "D").ToList();
                // A delete runs for every "D" record, OID 0 included. Deletes run before
                // ListaLocal is read, so a non-"D" record in the same batch for a just-deleted OID
                // finds no local match and is inserted.
                foreach (var ObjExcluir in Excluir)
                    db.Execute("DELETE FROM Probabilidade WHERE OID = ?", ObjExcluir.OID);
                var ListaLocal = db.Table<Probabilidade>().ToList(); // Variável que recebe a lista da base de dados SQLite(Listagem Local)
                List<Probabilidade> Inserir = new List<Probabilidade>();
                List<Probabilidade> Atualizar = new List<Probabilidade>();

                // With no local rows, every non-"D" record is inserted and no SYNC_DATE is
                // parsed.
                if (ListaLocal == null || ListaLocal.Count() <= 0)
                {
                    // InsertAll
                    InsertAll(ListaInserirAterar);
                }
                else
                {
                    // Percorre a Lista que irá sincronizar	
                    foreach (var Obj in ListaInserirAterar)
                    {
                        // Only local rows with a positive OID can match, so an incoming
                        // record with OID 0 is always inserted.
                        var objLocal = ListaLocal.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Each date is parsed, reformatted with "G" (which has no fractional
                        // seconds) and parsed again before UTC conversion. For example, local
                        // 10:00:00.900 and incoming 10:00:00.100 compare equal, so the incoming
                        // record wins.
                        var SYNC_DATE = objLocal == null ? new DateTime() : DateTime.Parse(DateTime.Parse(objLocal.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // Parsed even for new records, so an unparsable SYNC_DATE aborts the whole
                        // merge through the catch.
                        var ObjSYNC_DATE = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        if (objLocal != null && SYNC_DATE <= ObjSYNC_DATE)
                        {
                            // The local ID is copied onto the incoming object so the update
                            // targets the existing row.
                            Obj.ID = objLocal.ID;
                            Atualizar.Add(Obj);
                        }
                        else if (objLocal == null)
                        {
                            Inserir.Add(Obj);
                        }
                    }
                    // Inserts run before updates, and both run after the deletes.
                    InsertAll(Inserir);
                    UpdateAll(Atualizar);
                }
            }
            catch (Exception exc)
            {
                // Only exc.Message is kept, so the inner exception and its stack trace are lost.
                throw new Exception("Método: " + "InserirOuAtualizarSinc" + " <br/> " + "Classe: " + "ProbabilidadeRepository" + " <br/> " + exc.Message);
            }
        }

        public static int UpdateAll(List<Probabilidade> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                return db.UpdateAll(list,true);
            }
            catch (Exception exc)
            {
                // The class label here is "Repository", not the class name.
                throw new Exception("Método: " + "UpdateAll" + " <br/> " + "Classe: " + "Repository" + " <br/> " + exc.Message);
            }
        }

        public static int InsertAll(List<Probabilidade> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                return db.InsertAll(list,true);
            }
            catch (Exception exc)
            {
                throw new Exception("Método: " + "InsertAll" + " <br/> " + "Classe: " + "Repository" + " <br/> " + exc.Message);
            }
        }
    }
}
