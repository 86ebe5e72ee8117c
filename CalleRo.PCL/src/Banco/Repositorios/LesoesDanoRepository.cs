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
    /// Static repository over the shared connection for the LesoesDano table.
    /// </summary>
    public static class LesoesDanoRepository
    {
        private static SQLiteConnection db = ConexaoSQLite.db;

        #region Métodos uteis.

        public static int DeleteAll()
        {
            // Empties the table, including soft-deleted rows.
            return db.Execute("DELETE FROM LesoesDano");
        }

        #endregion Métodos uteis.

        #region Lógica de buscar e inserir

        /// <summary>
        /// Busca todos os registro não foram excluidos
        /// </summary>
        /// <returns></returns>
        public static List<LesoesDano> Get()
        {
            return db.Table<LesoesDano>().Where(a => a.GCRecord == 0).ToList();
        }

        /// <summary>
        /// Responsavel em receber uma lista de registros, e decidir qual processo deve ser realizado.
        /// </summary>
        /// <param name="Lista"></param>
        public static void InserirOuAtualizarSinc(List<LesoesDano> Lista)
        {
            try
            {
                // A null or empty list leaves the table unchanged.
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var Inserir_Atualizar = Lista.Where(x => x.Acao != "D").ToList();
                // "D" records are split off and removed locally by OID.
                var Excluir = Lista.Where(x => x.Acao == "D").ToList();
                foreach (var Obj in Excluir.Where(x => x.OID > 0))
                    db.Execute("DELETE FROM LesoesDano WHERE OID = ?", Obj.OID);

                // All rows take part, soft-deleted ones included, so a record matching a hidden
                // row updates it.
                List<LesoesDano> LstBanco = db.Table<LesoesDano>().ToList();

                //Obj = Objeto que chegou na lista do servidor
                //x   = Objeto do Banco

                //Separa os que eu vou inserir de os que eu vou alterar
                List<LesoesDano> LstInserir = new List<LesoesDano>();
                List<LesoesDano> LstAtualizar = new List<LesoesDano>();

                //Sem nenhum registro no banco
                if (LstBanco == null || LstBanco.Count() <= 0)
                {
                    InsertAll(Inserir_Atualizar);
                }
                else
                {
                    //Controlador de Objetos que serão inseridos e atualizados
                    foreach (var Obj in Inserir_Atualizar)
                    {
                        // Matching is by OID, and only for positive OIDs.
                        LesoesDano Registro_Banco = LstBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Both dates are cut to whole seconds by the "G" round trip; a SYNC_DATE
                        // that fails to parse throws.
                        DateTime data_banco = Registro_Banco != null ? DateTime.Parse(DateTime.Parse(Registro_Banco.SYNC_DATE).ToString("G")).ToUniversalTime() : new DateTime();
                        DateTime data_recebida = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        //Adicionar na lista de registro a serem atualizados
                        if (Registro_Banco != null && data_banco <= data_recebida)
                        {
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
                // Keeps only the inner message; inserts made before a failing update remain.
                throw new Exception("Método: " + "InserirOuAtualizarSinc" + " <br/> Classe: " + "LesoesDanoRepository" + " <br/> " + ex.Message);
            }
        }

        #endregion Lógica de buscar e inserir

        #region Lógica de inserir, atualizar.

        public static int UpdateAll(List<LesoesDano> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Single transaction for the whole list.
                return db.UpdateAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: " + "UpdateAll" + " <br/> Classe: " + "Repository" + " <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<LesoesDano> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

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
