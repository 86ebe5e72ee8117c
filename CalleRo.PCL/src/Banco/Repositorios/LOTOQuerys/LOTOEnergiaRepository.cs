using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades.LOTOS;
using SQLite.Net;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios.LOTOQuerys
{
    /// <summary>
    /// Static repository over EnergiaLOTO; here GCRecord is a string, and null or empty means the
    /// row is live.
    /// </summary>
    public static class LOTOEnergiaRepository
    {
        #region Atributos
        private static SQLiteConnection db = ConexaoSQLite.db;
        #endregion Atributos

        #region Métodos Públicos

        /// <summary>
        /// Retorna a lista com as energias.
        /// </summary>
        /// <returns> List&lt;EnergiaLOTO&gt; </returns>
        public static List<EnergiaLOTO> RetornarEnergiasLOTO()
        {
            // Only live rows are returned; a GCRecord of "0" is excluded here even though the sync
            // below inserts such rows.
            return db.Table<EnergiaLOTO>().Where(x => string.IsNullOrEmpty(x.GCRecord)).ToList();
        }

        /// <summary>
        /// Sync is delete-then-reinsert: every incoming OID is removed first, then only live rows
        /// are inserted again, so deleted records end up gone.
        /// </summary>
        public static void AtualizarOuDeletar(List<EnergiaLOTO> Lista)
        {
            try
            {
                if ((Lista == null) || (Lista.Count <= 0)) return;

                //retirando os registros com GCRecord vazio ou == 0
                List<EnergiaLOTO> lstPararInsert = Lista.Where(x => string.IsNullOrEmpty(x.GCRecord) || x.GCRecord == "0").ToList();

                //Inicialmente verifica se a tabela está vazia.
                //Caso a tabela esteja vazia, eu apenas insiro os registros.
                if (db.Table<EnergiaLOTO>().FirstOrDefault() != null)
                {
                    //caso seja IOS, eu realizo a exclusão de uma única vez
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // On iOS all OIDs go into one statement, so a large list yields one
                        // placeholder per record in a single delete.
                        DeletarRegistrosOID(Lista.Where(x => x.OID > 0).Select(y => y.OID).ToList());
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        //cria uma lista de lista para separar os registros para deleção em lotes de 499.
                        List<List<EnergiaLOTO>> listasparadel = new List<List<EnergiaLOTO>>();

                        //percorro a lista de registros em lotes de 499 em 499.
                        for (int i = Lista.Count, j = 0; j < i; j++)
                        {
                            // Stops once Lista is drained, since i holds the starting count and
                            // would keep looping.
                            if (Lista.Count <= 0) break;

                            //pego essa lista até o limite de 499.
                            List<EnergiaLOTO> listatemp = Lista.Take(499).ToList();
                            listasparadel.Add(listatemp);

                            //removo a lista mata-fome do principal "Lista" para não ficar operando repetido.
                            Lista.RemoveRange(0, listatemp.Count);
                        }
                        //Agora eu tenho uma lista de listas para fazer os deletes..
                        for (int i = 0; i < listasparadel.Count(); i++)
                        {
                            DeletarRegistrosOID(listasparadel[i].Where(x => x.OID > 0).Select(y => y.OID).ToList());
                        }
                    }
                }
                // lstPararInsert was copied before the batching emptied Lista, so the live rows
                // survive to be inserted.
                InsertAll(lstPararInsert);

            }
            catch (Exception ex)
            {
                throw new Exception("Método: InserirOuAlterar <br/> Classe: EnergiaLOTORepository <br/> " + ex.Message);
            }
        }

        /// <summary>
        /// Insere varios registros de uma única vez na tabela.
        /// </summary>
        /// <param name="Lista">Lista de objetos do tipo EnergiaLOTO a ser gravada.</param>
        /// <returns></returns>
        public static int InsertAll(List<EnergiaLOTO> Lista)
        {
            try
            {
                if ((Lista == null) || (Lista.Count == 0))
                    return 0;

                return db.InsertAll(Lista);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: LOTOBloqueioRepository <br/> " + ex.Message);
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
                // One "?" per OID; an empty list returns 0 before producing an invalid "in ()".
                string sqlparametros = string.Join(",", OIDS.Select(x => "?").ToList());

                //Executar o comando sql na tabela.
                return db.Execute("delete from EnergiaLOTO where oid in (" + sqlparametros + ")", OIDS.Select(x => x.ToString()).ToArray());

            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarRegistrosOID <br/> Classe: EnergiaLOTORepository <br/> " + ex.Message);
            }
        }

        #endregion Métodos Públicos







        internal static List<EnergiaLOTO> GetAll()
        {
            return db.Table<EnergiaLOTO>().ToList();
        }
    }
}
