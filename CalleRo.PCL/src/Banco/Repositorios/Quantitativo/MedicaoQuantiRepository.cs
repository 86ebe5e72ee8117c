using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades.Quantitativo;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios.Quantitativo
{
    /// <summary>
    /// Static repository over the MedicaoQuanti table, sharing the ConexaoSQLite connection.
    /// </summary>
    public static class MedicaoQuantiRepository
    {

        #region Atributos
        private static SQLiteConnection db = ConexaoSQLite.db;
        #endregion Atributos

        #region Métodos Públicos

        public static MedicaoQuanti GetByTarefaCondicao(string Tarefa, int Condicao)
        {
            try
            {
                // Tarefas is matched as a substring, so a task name contained in a longer one also
                // matches; the last row returned is taken, with no ORDER BY deciding which that
                // is.
                return db.Query<MedicaoQuanti>(@"SELECT OID, Grupo, Condicao, Tarefas, DataMedicao,Valor,Faixas 
	                                            FROM MedicaoQuanti WHERE Tarefas like (?) AND Condicao = ?", "%" + Tarefa + "%", Condicao).LastOrDefault();
            }
            catch (Exception)
            {
                // Any query failure is reported as null, the same as no matching measurement.
                return null;
            }
        }

        /// <summary>
        /// Insere ou atualiza varios objetos do tipo MedicaoQuanti.
        /// </summary>
        /// <param name="Lista">Lista de Objetos do tipo MedicaoQuanti.</param>
        public static void InserirOuAtualizar(List<MedicaoQuanti> Lista)
        {
            try
            {

                if ((Lista == null) || (Lista.Count() <= 0)) return;

                List<MedicaoQuanti> ListaUpdate = new List<MedicaoQuanti>();
                List<MedicaoQuanti> ListaInsert = new List<MedicaoQuanti>();
                //se a tabela está vazia, eu insiro tudo.
                if (db.Table<MedicaoQuanti>().FirstOrDefault() == null)
                {
                    // Unlike ClasseExposicao, every row is written here, with no GCRecord filter
                    // and no date check.
                    InsertAll(Lista);
                }
                else
                {

                    TableQuery<MedicaoQuanti> tabela = db.Table<MedicaoQuanti>();

                    foreach (var Medicao in Lista)
                    {
                        //pega o registro do banco
                        MedicaoQuanti temp = tabela.Where(x => x.OID == Medicao.OID).FirstOrDefault();

                        if (temp != null)
                        {
                            Medicao.ID = temp.ID;
                            ListaUpdate.Add(Medicao);
                        }
                        else
                        {
                            ListaInsert.Add(Medicao);
                        }
                    }
                }
                // Both lists are still empty when the table-empty branch ran, so these calls then
                // return 0 without touching the database.
                InsertAll(ListaInsert);
                UpdateAll(ListaUpdate);

            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAtualizar <br/> Classe: ClasseExposicaoRepository <br/> " + ex.Message);
            }
        }
        /// <summary>
        /// Grava varios registros de uma única vez na tabela.
        /// </summary>
        /// <param name="Lista">Lista de objetos do tipo MedicaoQuanti a ser gravada.</param>
        /// <returns></returns>
        public static int InsertAll(List<MedicaoQuanti> Lista)
        {
            try
            {
                if ((Lista == null) || (Lista.Count == 0))
                    return 0;

                return db.InsertAll(Lista);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Atualiza varios registros de uma única vez na tabela.
        /// </summary>
        /// <param name="Lista">Lista de objetos do tipo MedicaoQuanti a ser gravada.</param>
        /// <returns></returns>
        public static int UpdateAll(List<MedicaoQuanti> Lista)
        {
            try
            {
                if ((Lista == null) || (Lista.Count == 0))
                    return 0;

                return db.UpdateAll(Lista);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Deleta varios registros de uma única vez na tabela.
        /// </summary>
        /// <param name="Lista">Lista de objetos do tipo MedicaoQuanti a ser deletada.</param>
        /// <returns></returns>
        public static int DeleteAll(List<MedicaoQuanti> Lista)
        {
            try
            {
                // Builds one "?" per record so the OIDs are passed as parameters rather than
                // spliced into the SQL.
                if ((Lista == null) || (Lista.Count <= 0)) return 0;

                //Criar a lista com os OIDS
                List<int> OIDS = Lista.Select(Y => Y.OID).ToList();
                //Passar os ? para determinar os parametros do sql.
                string sqlparametros = string.Join(",", OIDS.Select(x => "?").ToList());

                //Executar o comando sql na tabela.
                return db.Execute("Delete from MedicaoQuanti where OID in (" + sqlparametros + ")", OIDS.Select(x => x.ToString()).ToArray());

            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarComOID <br/> Classe: ClasseExposicaoRepository <br/> " + ex.Message);
            }
        }
        #endregion Métodos Públicos
    }
}
