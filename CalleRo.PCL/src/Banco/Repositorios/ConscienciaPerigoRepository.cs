/*
 * Keeps the local ConscienciasPerigo table in step with server data over the shared SQLite
 * connection. Get and GetById return only rows whose GCRecord is 0, while the sync merge looks at
 * every stored row. InserirOuAtualizarSinc first runs the per-OID deletes for "D" items. It then
 * loads the table, sorts the remaining items into inserts and updates by OID and sync date, and
 * passes both batches to InsertAll and UpdateAll.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class ConscienciaPerigoRepository
    {
        /// <summary>
        /// Set once, when the class is first used, so every method shares the connection that
        /// ConexaoSQLite.db held at that moment.
        /// </summary>
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static int DeleteAll()
        {
            // Deletes every row, including those with a nonzero GCRecord, and returns the number
            // removed.
            return db.Execute("DELETE FROM ConscienciasPerigo");
        }

        public static List<ConscienciasPerigo> Get()
        {
            return db.Table<ConscienciasPerigo>().Where(a => a.GCRecord == 0).ToList();
        }

        public static ConscienciasPerigo GetById(int id)
        {
            return db.Table<ConscienciasPerigo>().Where(a => a.OID == id && a.GCRecord == 0).FirstOrDefault();
        }

        /// <summary>
        /// Merges a synced list: "D" rows delete the local row, unknown OIDs are inserted, known OIDs
        /// are updated when the incoming sync date is the same or later.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<ConscienciasPerigo> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                List<ConscienciasPerigo> listaIns_Atu = Lista.Where(x => x.Acao != "D").ToList();
                // Deletes run before the table is read, so a non-"D" item that shares an OID with
                // a "D" item in the same batch is then treated as new and inserted.
                foreach (var Obj in Lista.Where(x => x.Acao == "D"))
                    db.Execute("DELETE FROM ConscienciasPerigo WHERE OID = ?", Obj.OID);

                List<ConscienciasPerigo> ListaBanco = db.Table<ConscienciasPerigo>().ToList();


                List<ConscienciasPerigo> ListaInserir = new List<ConscienciasPerigo>();
                List<ConscienciasPerigo> ListaAtualizar = new List<ConscienciasPerigo>();

                // With no local rows every non-"D" item is inserted without a date check.
                if (ListaBanco == null || ListaBanco.Count() <= 0)
                {
                    InsertAll(listaIns_Atu);

                }
                else
                {
                    foreach (var Obj in listaIns_Atu)
                    {
                        // An incoming item with OID 0 or below never matches a stored row, so it
                        // falls to the insert branch.
                        var ObjBanco = ListaBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Parsing, formatting with "G" and parsing again drops fractional seconds,
                        // so dates compare to the whole second: stored 10:00:00.900 and incoming
                        // 10:00:00.100 both become 10:00:00 and count as equal. A null or
                        // unparsable SYNC_DATE throws and aborts the rest of the merge.
                        DateTime ObjBancoSyncServer = (ObjBanco == null ? default(DateTime) : DateTime.Parse(DateTime.Parse(ObjBanco.SYNC_DATE).ToString("G")).ToUniversalTime());
                        DateTime ObjSyncServer = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                        // When the stored row carries a later date, neither branch matches and the
                        // incoming item is dropped without a write.
                        if (ObjBanco != null && ObjBancoSyncServer <= ObjSyncServer)
                        {
                            Obj.ID = ObjBanco.ID;
                            ListaAtualizar.Add(Obj);
                        }
                        else if (ObjBanco == null)
                        {
                            ListaInserir.Add(Obj);
                        }
                    }

                    InsertAll(ListaInserir);
                    UpdateAll(ListaAtualizar);
                }
            }
            catch (Exception e)
            {
                // The new exception keeps only the inner message, prefixed with the method and
                // class names.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: ConscienciaPerigoRepository <br/> " + e.Message);
            }
        }

        public static int UpdateAll(List<ConscienciasPerigo> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);

            }
            catch (Exception e)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }

        public static int InsertAll(List<ConscienciasPerigo> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.InsertAll(list);

            }
            catch (Exception e)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + e.Message);
            }
        }
    }
}
