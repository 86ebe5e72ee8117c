namespace CalleRo.PCL.Banco.Repositorios
{
    #region Usings
    using CalleRo.Domain.Entidades;
    using SQLite.Net;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    #endregion Usings

    /// <summary>
    /// Static repository over the shared SQLite connection; every method works on the
    /// EficaciasControle table and keeps no state of its own.
    /// </summary>
    public static class EficaciasControleRepository
    {
        /// <summary>
        /// Captured once when the class is first used, so a connection replaced later in
        /// ConexaoSQLite is not seen here.
        /// </summary>
        private static SQLiteConnection db = ConexaoSQLite.db;

        #region Métodos uteis.

        public static EficaciasControle GetById(int eficaciaControleId)
        {
            // Looks up by OID, the server key, not by the local ID; returns null when no row
            // matches.
            return db.Table<EficaciasControle>().Where(e => e.OID == eficaciaControleId).FirstOrDefault();
        }

        public static int DeleteAll()
        {
            // Removes every row, including ones with GCRecord set, and returns the number of rows
            // deleted.
            return db.Execute("DELETE FROM EficaciasControle");
        }

        #endregion Métodos uteis.

        #region Lógica de buscar e inserir

        /// <summary>
        /// Busca todos os registro não foram excluidos
        /// </summary>
        /// <returns></returns>
        public static List<EficaciasControle> Get()
        {
            // A row counts as live only when GCRecord is 0; any other value hides it from
            // listings.
            return db.Table<EficaciasControle>().Where(a => a.GCRecord == 0).ToList();
        }

        /// <summary>
        /// Responsavel em receber uma lista de registros, e decidir qual processo deve ser realizado.
        /// </summary>
        /// <param name="Lista"></param>
        public static void InserirOuAtualizarSinc(List<EficaciasControle> Lista)
        {
            try
            {
                // A null or empty batch is a no-op, so the local table is left untouched.
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var Inserir_Atualizar = Lista.Where(x => x.Acao != "D").ToList();
                // Rows marked "D" are separated out and their local rows deleted by OID.
                var Excluir = Lista.Where(x => x.Acao == "D").ToList();
                foreach (var Obj in Excluir)
                    db.Execute("DELETE FROM EficaciasControle WHERE OID = ?", Obj.OID);

                // Loaded once before the loop, so duplicates of one OID within the same batch are
                // all treated as new inserts.
                List<EficaciasControle> LstBanco = db.Table<EficaciasControle>().ToList();

                //Obj = Objeto que chegou na lista do servidor
                //x   = Objeto do Banco

                //Separa os que eu vou inserir de os que eu vou alterar
                List<EficaciasControle> LstInserir = new List<EficaciasControle>();
                List<EficaciasControle> LstAtualizar = new List<EficaciasControle>();

                //Sem nenhum registro no banco
                if (LstBanco == null || LstBanco.Count() <= 0)
                {
                    // With an empty table every non-"D" row is inserted without comparing dates or
                    // OIDs.
                    InsertAll(Inserir_Atualizar);
                }
                else
                {
                    //Controlador de Objetos que serão inseridos e atualizados
                    foreach (var Obj in Inserir_Atualizar)
                    {
                        // An OID of 0 or less never matches, so such records are always inserted
                        // as new rows.
                        EficaciasControle Registro_Banco = LstBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Both dates go through Parse, ToString("G") and Parse again, which drops
                        // fractional seconds; an unparsable SYNC_DATE throws and aborts the whole
                        // batch.
                        DateTime data_banco = Registro_Banco != null ? DateTime.Parse(DateTime.Parse(Registro_Banco.SYNC_DATE).ToString("G")).ToUniversalTime() : new DateTime();
                        DateTime data_recebida = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        //Adicionar na lista de registro a serem atualizados
                        if (Registro_Banco != null && data_banco <= data_recebida)
                        {
                            // Copying the local ID makes the update target the existing row; equal
                            // dates also update, so a resent record overwrites the stored copy.
                            Obj.ID = Registro_Banco.ID;
                            LstAtualizar.Add(Obj);
                        }
                        else if (Registro_Banco == null)
                        {
                            //Adicionar na lista de registro a serem inseridos
                            LstInserir.Add(Obj);
                        }
                    }

                    //Inserir
                    InsertAll(LstInserir);
                    //Atualizar
                    UpdateAll(LstAtualizar);
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with method and class names, keeping only the inner message;
                // earlier inserts are not rolled back.
                throw new Exception("Método: " + "InserirOuAtualizarSinc" + " <br/> Classe: " + "EficaciasControleRepository" + " <br/> " + ex.Message);
            }
        }

        #endregion Lógica de buscar e inserir

        #region Lógica de inserir, atualizar.

        public static int UpdateAll(List<EficaciasControle> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // The true flag runs the whole list in one transaction, so a failure leaves none
                // of the list applied.
                return db.UpdateAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: " + "UpdateAll" + " <br/> Classe: " + "Repository" + " <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<EficaciasControle> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Runs in a single transaction; returns the number of rows inserted, or 0 for an
                // empty list.
                return db.InsertAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: " + "InsertAll" + " <br/> Classe: " + "Repository" + " <br/> " + ex.Message);
            }
        }

        #endregion Lógica de inserir, atualizar.
    }
}
