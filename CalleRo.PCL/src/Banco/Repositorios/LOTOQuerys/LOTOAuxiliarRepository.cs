using CalleRo.Domain.Entidades.LOTOS;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios.LOTOQuerys
{
    /// <summary>
    /// Static repository over LOTOAuxiliar, whose GCRecord is a string where null or empty means
    /// live.
    /// </summary>
    public static class LOTOAuxiliarRepository
    {
        #region Atributos
        private static SQLiteConnection db = ConexaoSQLite.db;
        #endregion Atributos

        #region Métodos Públicos

        public static List<LOTOAuxiliar> GetAll()
        {
            return db.Table<LOTOAuxiliar>().ToList();
        }


        /// <summary>
        /// Retorna a lista com os registros não excluídos.
        /// </summary>
        /// <returns> List&lt;LOTOAuxiliar&gt; </returns>
        public static List<LOTOAuxiliar> RetornarEnergiasLOTO()
        {
            return db.Table<LOTOAuxiliar>().Where(x => string.IsNullOrEmpty(x.GCRecord)).ToList();
        }
        /// <summary>
        /// Retorna a lista com as observações.
        /// </summary>
        /// <returns> List&lt;LOTOAuxiliar&gt; </returns>
        public static List<LOTOAuxiliar> RetornarObservacoes()
        {
            // Observations are filtered only by TipoObservacao, so rows with a GCRecord set are
            // still returned here.
            return db.Table<LOTOAuxiliar>().Where(x => x.TipoObservacao == true).ToList();
        }
        /// <summary>
        /// Retorna a lista de métodos.
        /// </summary>
        /// <returns></returns>
        public static List<LOTOAuxiliar> RetornarMetodos(int oidenergia)
        {
            // Methods are limited to one energy OID, but rows with a GCRecord set are not
            // excluded.
            return db.Table<LOTOAuxiliar>().Where(x => x.TipoMetodo == true && x.Energia == oidenergia).ToList();
        }
        /// <summary>
        /// Retorna a lista dos locais.
        /// </summary>
        /// <returns> List&lt;LOTOAuxiliar&gt; </returns>
        public static List<LOTOAuxiliar> RetornarLocais(int oidenergia)
        {
            return db.Table<LOTOAuxiliar>().Where(x => x.TipoLocal == true && x.Energia == oidenergia).ToList();
        }

        /// <summary>
        /// Removes every incoming OID and then reinserts only the live rows, so records deleted on
        /// the server disappear locally.
        /// </summary>
        public static void AtualizarOuDeletar(List<LOTOAuxiliar> Lista)
        {
            try
            {
                if ((Lista == null) || (Lista.Count <= 0)) return;

                //retirando os registros com GCRecord vazio
                List<LOTOAuxiliar> lstPararInsert = Lista.Where(x => string.IsNullOrEmpty(x.GCRecord)).ToList();

                //Inicialmente verifica se a tabela está vazia.
                //Caso a tabela esteja vazia, eu apenas insiro os registros.
                if (db.Table<LOTOAuxiliar>().FirstOrDefault() != null)
                {
                    //caso seja IOS, eu realizo a exclusão de uma única vez
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // iOS deletes all OIDs in one statement, with one placeholder per record.
                        DeletarRegistrosOID(Lista.Where(x => x.OID > 0).Select(y => y.OID).ToList());
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        //cria uma lista de lista para separar os registros para deleção em lotes de 499.
                        List<List<LOTOAuxiliar>> listasparadel = new List<List<LOTOAuxiliar>>();

                        //percorro a lista de registros em lotes de 499 em 499.
                        for (int i = Lista.Count, j = 0; j < i; j++)
                        {
                            // Ends the loop as soon as Lista is empty; i holds the original count
                            // and is not updated.
                            if (Lista.Count <= 0) break;

                            //pego essa lista até o limite de 499.
                            List<LOTOAuxiliar> listatemp = Lista.Take(499).ToList();
                            listasparadel.Add(listatemp);

                            //removo a lista mata-fome do principal "Lista" para não ficar operando repetido.
                            Lista.RemoveRange(0, listatemp.Count);
                        }
                        //Agora eu tenho uma lista de listas para fazer os deletes..
                        for (int i = 0; i < listasparadel.Count(); i++)
                        {
                            // Records with OID 0 or less are left out of the delete, so such rows
                            // are only ever inserted, never replaced.
                            DeletarRegistrosOID(listasparadel[i].Where(x => x.OID > 0).Select(y => y.OID).ToList());
                        }
                    }
                }
                // The live rows were copied before batching emptied Lista, so the inserts are
                // unaffected by it.
                InsertAll(lstPararInsert);

            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAlterar <br/> Classe: LOTOAuxiliarRepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Insere varios registros de uma única vez na tabela.
        /// </summary>
        /// <param name="Lista">Lista de objetos do tipo LOTOAuxiliar a ser gravada.</param>
        /// <returns></returns>
        public static int InsertAll(List<LOTOAuxiliar> Lista)
        {
            try
            {
                if ((Lista == null) || (Lista.Count == 0))
                    return 0;

                return db.InsertAll(Lista);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: LOTOAuxiliar <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Deleta os dados da tabela através dos OIDS passados em lote.
        /// </summary>
        /// <param name="OIDS">Lista de int com os OIDS a serem deletados.</param>
        /// <returns></returns>
        public static int DeletarRegistrosOID(List<int> OIDS)
        {
            try
            {
                if ((OIDS == null) || (OIDS.Count <= 0)) return 0;
                // Builds "?,?,..." with one placeholder per OID so the values are bound as
                // parameters.
                string sqlparametros = string.Join(",", OIDS.Select(x => "?").ToList());

                //Executar o comando sql na tabela.
                return db.Execute("delete from LOTOAuxiliar where oid in (" + sqlparametros + ")", OIDS.Select(x => x.ToString()).ToArray());

            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarRegistrosOID <br/> Classe: LOTOAuxiliarRepository <br/> " + ex.Message);
            }
        }

        #endregion Métodos Públicos


    }
}
