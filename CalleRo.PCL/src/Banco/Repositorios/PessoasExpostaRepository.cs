using CalleRo.Domain.Entidades;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class PessoasExpostaRepository
    {
        /// <summary>
        /// Shared connection from ConexaoSQLite, so every call in this class uses the same SQLite
        /// connection.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;

        /// <summary>
        /// Removes every row, including those with GCRecord set, and returns the number of rows
        /// deleted.
        /// </summary>
        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM PessoasExposta");
        }

        /// <summary>
        /// Only records with GCRecord == 0 count as active; all other rows are left out.
        /// </summary>
        public static List<PessoasExposta> Get()
        {
            return db.Table<PessoasExposta>().Where(a => a.GCRecord == 0).ToList();
        }

        /// <summary>
        /// Returns null when no active record has that OID.
        /// </summary>
        public static PessoasExposta GetById(int id)
        {
            var obj = db.Table<PessoasExposta>().
                Where(a => a.GCRecord == 0 && a.OID == id).
                FirstOrDefault();
            return obj;
        }

        /// <summary>
        /// Records with Acao "D" remove the local row with the same OID. An incoming record whose local copy is newer is
        /// skipped.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<PessoasExposta> Lista) // Não incluir nas Lista o GC = 1, se existir na sua tabela local, atualiza
        {
            try
            {
                // A null or empty list does nothing and reports no error.
                if (Lista == null)
                    return;
                if (Lista.Count() <= 0)
                    return;

                List<PessoasExposta> ListaInserirAterar = Lista.Where(x => x.Acao != "D").ToList();
                List<PessoasExposta> Excluir = Lista.Where(x => x.Acao == "D").ToList();
                foreach (var ObjExcluir in Excluir.Where(x => x.OID > 0))
                    db.Execute("DELETE FROM PessoasExposta WHERE OID = ?", ObjExcluir.OID);
                var ListaLocal = db.Table<PessoasExposta>().ToList(); // Variável que recebe a lista da base de dados SQLite(Listagem Local)
                List<PessoasExposta> Inserir = new List<PessoasExposta>();
                List<PessoasExposta> Atualizar = new List<PessoasExposta>();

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
                        // Only local rows (soft-deleted ones too) with a positive OID can match, so
                        // an incoming record with OID 0 is always treated as new.
                        var objLocal = ListaLocal.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // The round trip through "G" drops fractional seconds, so 10:00:00.900 and
                        // 10:00:00.100 compare as equal. A SYNC_DATE that cannot be parsed throws
                        // and ends the whole merge.
                        var SYNC_DATE = objLocal == null ? new DateTime() : DateTime.Parse(DateTime.Parse(objLocal.SYNC_DATE).ToString("G")).ToUniversalTime();
                        var ObjSYNC_DATE = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // The comparison is inclusive: when both dates are equal, the incoming
                        // record still overwrites the local one.
                        if (objLocal != null && SYNC_DATE <= ObjSYNC_DATE)
                        {
                            // The local primary key is copied onto the incoming object so that
                            // UpdateAll changes the existing row and does not miss it.
                            Obj.ID = objLocal.ID;
                            Atualizar.Add(Obj);
                        }
                        else if (objLocal == null)
                        {
                            Inserir.Add(Obj);
                        }
                    }
                    InsertAll(Inserir);
                    UpdateAll(Atualizar);
                }
            }
            catch (Exception exc)
            {
                // Only the message is kept; the original exception and its stack are not attached.
                throw new Exception("Método: " + "InserirOuAtualizarSinc" + " <br/> " + "Classe: " + "PessoasExpostaRepository" + " <br/> " + exc.Message);
            }
        }

        public static int UpdateAll(List<PessoasExposta> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                // The true argument runs all updates in one transaction.
                return db.UpdateAll(list, true);
            }
            catch (Exception exc)
            {
                throw new Exception("Método: " + "UpdateAll" + " <br/> " + "Classe: " + "Repository" + " <br/> " + exc.Message);
            }
        }

        public static int InsertAll(List<PessoasExposta> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                // The true argument runs all inserts in one transaction.
                return db.InsertAll(list, true);
            }
            catch (Exception exc)
            {
                throw new Exception("Método: " + "InsertAll" + " <br/> " + "Classe: " + "Repository" + " <br/> " + exc.Message);
            }
        }

    }
}
