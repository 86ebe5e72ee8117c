using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios
{
    /// <summary>
    /// Static repository sharing the ConexaoSQLite.db connection; the field is read once when the
    /// class is first touched.
    /// </summary>
    public static class IntensidadesExposicaoRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;
        
        public static IntensidadesExposicao GetById(int intensidadesExposicaoId)
        {           
            return db.Table<IntensidadesExposicao>().Where(e => e.OID == intensidadesExposicaoId).FirstOrDefault();
        }

        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM IntensidadesExposicao");
        }

        public static List<IntensidadesExposicao> Get()
        {
            return db.Table<IntensidadesExposicao>().Where(a => a.GCRecord == 0).ToList();
        }

        /// <summary>
        /// Merges a server batch: rows marked "D" delete the local row with their OID, new OIDs
        /// are inserted, known OIDs are updated only when the incoming SYNC_DATE is not older.
        /// </summary>
        public static void InserirOuAtualizarSinc(List<IntensidadesExposicao> Lista)
        {
            try
            {
                // Null or empty batch is a no-op, so nothing is read from the database.
                if (Lista == null || Lista.Count() <= 0) { return; }

                var cadastrosNovos = Lista.Where(x => x.Acao != "D").ToList();
                var cadastrosRemovidos = Lista.Where(x => x.Acao == "D").ToList();
                foreach (var Obj in cadastrosRemovidos)
                    db.Execute("DELETE FROM IntensidadesExposicao WHERE OID = ?", Obj.OID);

                // All rows are compared, soft-deleted ones included, so a row with the same OID
                // is updated, not inserted again.
                var todosDoBanco = db.Table<IntensidadesExposicao>().ToList();
                var cadastrosNoBanco = new List<IntensidadesExposicao>();
                var cadastrosParaAtualizar = new List<IntensidadesExposicao>();

                // With no local rows every non-"D" item is inserted without any date check.
                if (todosDoBanco == null || todosDoBanco.Count() <= 0)
                {
                    InsertAll(cadastrosNovos);
                }
                else
                {
                    foreach (var Obj in cadastrosNovos)
                    {
                        // OID must be positive to match; an item with OID 0 or less never matches
                        // and is always inserted.
                        var registroExistente = todosDoBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Both dates go through the "G" string format, which drops fractional
                        // seconds, so values differing only below one second compare equal and the
                        // incoming row wins.
                        var dataRegistroExistente = (registroExistente == null ? Convert.ToDateTime(null) : DateTime.Parse(registroExistente.SYNC_DATE.ToString("G")).ToUniversalTime());
                        var dataRegistroNovo = DateTime.Parse(Obj.SYNC_DATE.ToString("G")).ToUniversalTime();

                        // An existing row newer than the incoming one is left untouched and the
                        // item is dropped.
                        if (registroExistente != null && dataRegistroExistente <= dataRegistroNovo)
                        {
                            // Copies the local ID so UpdateAll targets the stored row instead of
                            // the server's key.
                            Obj.ID = registroExistente.ID;
                            cadastrosParaAtualizar.Add(Obj);
                        }
                        else if (registroExistente == null)
                        {
                            cadastrosNoBanco.Add(Obj);
                        }

                    }

                    InsertAll(cadastrosNoBanco);
                    UpdateAll(cadastrosParaAtualizar);


                }

            }
            catch (Exception ex)
            {
                // Rewraps with method and class tags; the original stack trace is not kept.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: IntensidadeExposicaoReposi <br/> " + ex.Message);

            }
        }

        #region Métodos CRUD

        /// <summary>
        /// Atualiza a lista no banco de dados
        /// </summary>
        /// <param name="list">Lista das atualizações a serem realizadas</param>
        /// <returns># de registros atualizados no banco</returns>
        public static int UpdateAll(List<IntensidadesExposicao> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Insere a lista no banco de dados
        /// </summary>
        /// <param name="list">Lista das inserções a serem realizadas</param>
        public static int InsertAll(List<IntensidadesExposicao> list)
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
        #endregion

    }
}
