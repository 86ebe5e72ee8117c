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
    /// Static repository over the shared connection for the EventosIndesejado table.
    /// </summary>
    public static class EventoIndesejadoRepository
    {
        private static SQLiteConnection db = ConexaoSQLite.db;

        #region Métodos uteis.

        public static int DeleteAll()
        {
            // Deletes all rows regardless of GCRecord and returns the count.
            return db.Execute("DELETE FROM EventosIndesejado");
        }

        #endregion Métodos uteis.

        #region Lógica de buscar e inserir

        /// <summary>
        /// Busca todos os registro não foram excluidos
        /// </summary>
        /// <returns></returns>
        public static List<EventosIndesejado> Get()
        {
            return db.Table<EventosIndesejado>().Where(a => a.GCRecord == 0).ToList();
        }

        /// <summary>
        /// Responsavel em receber uma lista de registros, e decidir qual processo deve ser realizado.
        /// </summary>
        /// <param name="Lista"></param>
        public static void InserirOuAtualizarSinc(List<EventosIndesejado> Lista)
        {
            try
            {
                // Nothing happens for a null or empty batch.
                if (Lista == null || Lista.Count() <= 0)
                    return;

                var Inserir_Atualizar = Lista.Where(x => x.Acao != "D").ToList();
                // Records marked "D" are separated and their local rows deleted by OID.
                var Excluir = Lista.Where(x => x.Acao == "D").ToList();
                foreach (var Obj in Excluir)
                    db.Execute("DELETE FROM EventosIndesejado WHERE OID = ?", Obj.OID);

                // Read once, so two incoming records with the same new OID are both inserted.
                List<EventosIndesejado> LstBanco = db.Table<EventosIndesejado>().ToList();

                //Obj = Objeto que chegou na lista do servidor
                //x   = Objeto do Banco

                //Separa os que eu vou inserir de os que eu vou alterar
                List<EventosIndesejado> LstInserir = new List<EventosIndesejado>();
                List<EventosIndesejado> LstAtualizar = new List<EventosIndesejado>();

                //Sem nenhum registro no banco
                if (LstBanco == null || LstBanco.Count() <= 0)
                {
                    // First load: every non-"D" record is inserted without date checks.
                    InsertAll(Inserir_Atualizar);
                }
                else
                {
                    //Controlador de Objetos que serão inseridos e atualizados
                    foreach (var Obj in Inserir_Atualizar)
                    {
                        // A non-positive OID never matches a stored row and is always inserted.
                        EventosIndesejado Registro_Banco = LstBanco.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();

                        // Parse, format with "G", parse again: fractional seconds are lost, so
                        // times differing only below a second compare equal and trigger an update.
                        DateTime data_banco = Registro_Banco != null ? DateTime.Parse(DateTime.Parse(Registro_Banco.SYNC_DATE).ToString("G")).ToUniversalTime() : new DateTime();
                        DateTime data_recebida = DateTime.Parse(DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();

                        //Adicionar na lista de registro a serem atualizados
                        if (Registro_Banco != null && data_banco <= data_recebida)
                        {
                            // Reuse of the local ID turns the save into an update of the existing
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
                }
            }
            catch (Exception ex)
            {
                // Rethrows with context; inserts already committed stay even if the update step
                // fails.
                throw new Exception("Método: " + "InserirOuAtualizarSinc" + " <br/> Classe: " + "EventoIndesejadoRepository" + " <br/> " + ex.Message);
            }
        }

        #endregion Lógica de buscar e inserir

        #region Lógica de inserir, atualizar.

        public static int UpdateAll(List<EventosIndesejado> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // All updates in one transaction.
                return db.UpdateAll(list, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: " + "UpdateAll" + " <br/> Classe: " + "Repository" + " <br/> " + ex.Message);
            }
        }

        public static int InsertAll(List<EventosIndesejado> list)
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
