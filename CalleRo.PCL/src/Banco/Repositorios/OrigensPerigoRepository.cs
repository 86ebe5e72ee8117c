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
    /// Static repository over the shared connection for the OrigensPerigo table.
    /// </summary>
    public static class OrigensPerigoRepository
    {
        private static SQLiteConnection db = ConexaoSQLite.db;

        #region Métodos uteis.

        public static int DeleteAll()
        {
            // Clears all rows, live or marked by GCRecord.
            return db.Execute("DELETE FROM OrigensPerigo");
        }

        #endregion Métodos uteis.

        #region Lógica de buscar e inserir

        /// <summary>
        /// Busca todos os registro não foram excluidos
        /// </summary>
        /// <returns></returns>
        public static List<OrigensPerigo> Get()
        {
            return db.Table<OrigensPerigo>().Where(a => a.GCRecord == 0).ToList();
        }

        /// <summary>
        /// Responsavel em receber uma lista de registros, e decidir qual processo deve ser realizado.
        /// </summary>
        /// <param name="Lista"></param>
        public static void InserirOuAtualizarSinc(List<OrigensPerigo> Lista)
        {
            try
            {
                // Empty or null input returns at once.
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var Inserir_Atualizar = Lista.Where(x => x.Acao != "D").ToList();
                // Deletion records are separated and removed from the local table below.
                var Excluir = Lista.Where(x => x.Acao == "D").ToList();

                // Snapshot taken before the loop; repeated new OIDs in one batch are each
                // inserted.
                List<OrigensPerigo> LstBanco = db.Table<OrigensPerigo>().ToList();

                //Obj = Objeto que chegou na lista do servidor
                //x   = Objeto do Banco

                //Separa os que eu vou inserir de os que eu vou alterar
                List<OrigensPerigo> LstInserir = new List<OrigensPerigo>();
                List<OrigensPerigo> LstAtualizar = new List<OrigensPerigo>();

                //Sem nenhum registro no banco
                if (LstBanco == null || LstBanco.Count() <= 0)
                {
                    // Empty table: all non-"D" records go straight in.
                    InsertAll(Inserir_Atualizar);
                }
                else
                {
                    //Controlador de Objetos que serão inseridos e atualizados
                    foreach (var Obj in Inserir_Atualizar)
                    {
                        // OIDs of 0 or less always count as new.
                        OrigensPerigo Registro_Banco = LstBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // The "G" round trip drops sub-second precision before comparing; an
                        // unparsable date aborts the batch.
                        DateTime data_banco = Registro_Banco != null ? DateTime.Parse(DateTime.Parse(Registro_Banco.SYNC_DATE).ToString("G")).ToUniversalTime() : new DateTime();
                        DateTime data_recebida = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        //Adicionar na lista de registro a serem atualizados
                        if (Registro_Banco != null && data_banco <= data_recebida)
                        {
                            // Carrying the local ID over is what lets UpdateAll find the stored
                            // row.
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

                    //Excluir
                    foreach (var Obj in Excluir.Where(x => x.OID > 0))
                        db.Execute("DELETE FROM OrigensPerigo WHERE OID = ?", Obj.OID);
                }
            }
            catch (Exception ex)
            {
                // Wraps the error with names; there is no rollback across the insert and update
                // steps.
                throw new Exception("Método: " + "InserirOuAtualizarSinc" + " <br/> Classe: " + "OrigensPerigoRepository" + " <br/> " + ex.Message);
            }
        }

        #endregion Lógica de buscar e inserir

        #region Lógica de inserir, atualizar.

        public static int UpdateAll(List<OrigensPerigo> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                return db.UpdateAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: " + "UpdateAll" + " <br/> Classe: " + "Repository" + " <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<OrigensPerigo> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Inserted in one transaction; returns the row count.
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
