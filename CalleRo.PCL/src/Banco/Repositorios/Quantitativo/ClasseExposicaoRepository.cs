using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades.Quantitativo;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios.Quantitativo
{
    /// <summary>
    /// Static repository over the ClasseExposicao table; every method shares the single connection
    /// taken from ConexaoSQLite when the class is first used.
    /// </summary>
    public static class ClasseExposicaoRepository
    {

        #region Atributos
        private static SQLiteConnection db = ConexaoSQLite.db;
        #endregion Atributos

        #region Métodos Públicos

        /// <summary>
        /// Retorna um registro da tabela pesquisado pelo OID.
        /// </summary>
        /// <param name="OID"></param>
        /// <returns></returns>
        public static ClasseExposicao GetByOID(int OID)
        {
            // Rows with GCRecord other than 0 count as deleted, so a deleted OID returns null just
            // as a missing one does.
            return db.Table<ClasseExposicao>().Where(x => x.OID == OID && x.GCRecord == 0).FirstOrDefault();
        }

        /// <summary>
        /// Insere ou atualiza varios objetos do tipo classeExposição.
        /// </summary>
        /// <param name="Lista">Lista de Objetos do tipo ClasseExposicao.</param>
        public static void InserirOuAtualizar(List<ClasseExposicao> Lista)
        {
            try
            {

                if ((Lista == null) || (Lista.Count() <= 0)) return;

                //separo a lista entre os que precisam ser incluidos, alterados ou removidos.
                List<ClasseExposicao> ListaNovosRegistros = Lista.Where(x => x.GCRecord == 0).ToList();
                // Rows marked for removal are split out here but never deleted in this method;
                // only GCRecord == 0 rows are written.
                List<ClasseExposicao> ListaRegistrosParaRemover = Lista.Where(x => x.GCRecord > 0).ToList();
                
                List<ClasseExposicao> ListaUpdate = new List<ClasseExposicao>();
                List<ClasseExposicao> ListaInsert = new List<ClasseExposicao>();
                //se a tabela está vazia, eu insiro tudo.
                if (db.Table<ClasseExposicao>().FirstOrDefault() == null)
                {
                    // On an empty table there is nothing to compare against, so every live row is
                    // inserted without checking its date.
                    InsertAll(ListaNovosRegistros);
                }
                else
                {
                    TableQuery<ClasseExposicao> tabela = db.Table<ClasseExposicao>();

                    foreach (var Obj in ListaNovosRegistros)
                    {
                        // OID must be positive to match, so incoming rows with OID 0 or less
                        // always land in the insert list, even when repeated.
                        ClasseExposicao temp = tabela.Where(x => x.OID == Obj.OID && x.OID > 0).FirstOrDefault();
                        if (temp != null)
                        {
                            // Both dates go through a parse, a "G" format and a second parse,
                            // which drops fractions of a second before comparing; an unparseable
                            // SYNC_DATE throws and aborts the whole batch.
                            DateTime dtTemp = System.DateTime.Parse(System.DateTime.Parse(temp.SYNC_DATE).ToString("G")).ToUniversalTime();
                            DateTime dtObj = System.DateTime.Parse(System.DateTime.Parse(Obj.SYNC_DATE).ToString("G")).ToUniversalTime();
                            // Equal dates still update, so re-sending the same sync overwrites the
                            // row; an older incoming row is dropped silently.
                            if (dtTemp <= dtObj)
                            {
                                // The local primary key is copied over so UpdateAll rewrites the
                                // existing row instead of missing it.
                                Obj.ID = temp.ID;
                                ListaUpdate.Add(Obj);
                            }
                        }
                        else if (temp == null)
                        {
                            ListaInsert.Add(Obj);
                        }
                    }
                    InsertAll(ListaInsert);
                    UpdateAll(ListaUpdate);
                }
            }
            catch (Exception ex)
            {
                // The original exception is replaced by one that keeps only its message, so the
                // stack trace and inner type are lost.
                throw new Exception("Método: InserirOuAtualizar <br/> Classe: ClasseExposicaoRepository <br/> " + ex.Message);
            }
        }
        /// <summary>
        /// Grava varios registros de uma única vez na tabela.
        /// </summary>
        /// <param name="Lista">Lista de objetos do tipo ClasseExposicao a ser gravada.</param>
        /// <returns></returns>
        public static int InsertAll(List<ClasseExposicao> Lista)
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
        /// <param name="Lista">Lista de objetos do tipo ClasseExposicao a ser gravada.</param>
        /// <returns></returns>
        public static int UpdateAll(List<ClasseExposicao> Lista)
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
        /// <param name="Lista">Lista de objetos do tipo ClasseExposicao a ser deletada.</param>
        /// <returns></returns>
        public static int DeleteAll(List<ClasseExposicao> Lista)
        {
            try
            {
                // Each OID becomes one "?" placeholder, e.g. three records give "in (?,?,?)"; an
                // empty list returns 0 before building an empty "in ()".
                if ((Lista == null) || (Lista.Count <= 0)) return 0;

                //Criar a lista com os OIDS
                List<int> OIDS = Lista.Select(Y => Y.OID).ToList();
                //Passar os ? para determinar os parametros do sql.
                string sqlparametros = string.Join(",", OIDS.Select(x => "?").ToList());

                //Executar o comando sql na tabela.
                return db.Execute("Delete from ClasseExposicao where OID in (" + sqlparametros + ")", OIDS.Select(x => x.ToString()).ToArray());

            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeletarComOID <br/> Classe: ClasseExposicaoRepository <br/> " + ex.Message);
            }
        }
        #endregion Métodos Públicos
    }
}
