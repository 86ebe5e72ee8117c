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
    /// Static repository over the shared connection for the Energia table; same merge rules as the
    /// other catalogues.
    /// </summary>
    public static class EnergiasRepository
    {
        private static SQLiteConnection db = ConexaoSQLite.db;

        #region Métodos uteis.

        public static int DeleteAll()
        {
            // Clears the whole table, live and GCRecord-marked rows alike.
            return db.Execute("DELETE FROM Energia");
        }

        #endregion Métodos uteis.

        #region Lógica de buscar e inserir

        /// <summary>
        /// Busca todos os registro não foram excluidos
        /// </summary>
        /// <returns></returns>
        public static List<Energia> Get()
        {
            return db.Table<Energia>().Where(a => a.GCRecord == 0).ToList();
        }

        /// <summary>
        /// Responsavel em receber uma lista de registros, e decidir qual processo deve ser realizado.
        /// </summary>
        /// <param name="Lista"></param>
        public static void InserirOuAtualizarSinc(List<Energia> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var Inserir_Atualizar = Lista.Where(x => x.Acao != "D").ToList();
                // "D" rows are collected and their local rows deleted by OID.
                var Excluir = Lista.Where(x => x.Acao == "D").ToList();
                foreach (var Obj in Excluir)
                    db.Execute("DELETE FROM Energia WHERE OID = ?", Obj.OID);

                // All rows are compared, soft-deleted ones included, so a record matching a
                // hidden row updates it.
                List<Energia> LstBanco = db.Table<Energia>().ToList();

                //Obj = Objeto que chegou na lista do servidor
                //x   = Objeto do Banco

                //Separa os que eu vou inserir de os que eu vou alterar
                List<Energia> LstInserir = new List<Energia>();
                List<Energia> LstAtualizar = new List<Energia>();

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
                        // OIDs of 0 or less never match and always become inserts.
                        Energia Registro_Banco = LstBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // The round trip through "G" format truncates to whole seconds; a bad date
                        // string throws for the whole batch.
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
                throw new Exception("Método: " + "InserirOuAtualizarSinc" + " <br/> Classe: " + "EnergiasRepository" + " <br/> " + ex.Message);
            }
        }

        #endregion Lógica de buscar e inserir

        #region Lógica de inserir, atualizar.

        public static int UpdateAll(List<Energia> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // One transaction for the list; rows are matched by the copied local ID.
                return db.UpdateAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: " + "UpdateAll" + " <br/> Classe: " + "Repository" + " <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<Energia> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // One transaction; an error rolls back this list but not updates done elsewhere.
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
