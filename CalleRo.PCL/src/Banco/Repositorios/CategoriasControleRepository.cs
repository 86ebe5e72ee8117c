/*
 * Maintains the local CategoriasControle table by replacement rather than by merge, and reads
 * categories by OID or by type flag. A sync deletes every stored row whose OID is in the incoming
 * list, whatever its Acao, and then inserts the records not marked "D". An incoming record
 * therefore replaces the stored one with no timestamp comparison. None of the readers here filter
 * on GCRecord.
 */
using CalleRo.Domain.Entidades;
using CalleRo.PCL.Banco;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CalleRo.PCL.Banco.Repositorios
{
    public static class CategoriasControleRepository
    {
        /// <summary>
        /// Shared connection read from ConexaoSQLite.db when the class is first used.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        public static CategoriasControle GetCategorias(int categoriaId)
        {
            // Returns null when no row has this OID.
            return db.Table<CategoriasControle>().Where(c => c.OID == categoriaId).FirstOrDefault();
        }

        public static int DeleteAll()
        {
            // Returns the number of rows deleted.
            return db.Execute("DELETE FROM CategoriasControle");
        }

        public static void InserirOuAtualizarSinc(List<CategoriasControle> Lista)
        {
            try
            {
                //Verificar se veio registros
                if (Lista == null || Lista.Count() <= 0)
                    return;

                // Built from the full list before the delete, so "D" records are only removed and
                // never put back.
                List<CategoriasControle> ListaNovos = Lista.Where(x => x.Acao != "D").ToList();

                //Deletar
                DeletarCategoriasControleOID(Lista);

                //Inserir novos registros
                InsertAll(ListaNovos);
            }
            catch (Exception ex)
            {
                // The rethrow keeps only the inner message behind the method and class names.
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: CategoriasControleRepository <br/> " + ex.Message);
            }

        }
        /// <summary>
        /// Deleta os CategoriasControle que vão ser atualizadas
        /// </summary>
        public static int DeletarCategoriasControleOID(List<CategoriasControle> Lista)
        {
            try
            {
                // A null or empty list returns 0 before any SQL is built, which also avoids an
                // empty IN ().
                if (Lista == null || Lista.Count <= 0)
                    return 0;

                // One "?" per OID, with the values passed separately: OIDs 4 and 7 give "OID in
                // (?,?)" with arguments "4" and "7". A duplicate OID only repeats a placeholder.
                List<int> ids = Lista.Select(Y => Y.OID).ToList();
                string condition = string.Join(",", ids.Select(x => "?").ToList<string>());
                // Returns how many rows the single DELETE removed.
                return db.Execute("Delete from CategoriasControle where OID in (" + condition + ")", ids.Select(x => x.ToString()).ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception("Método: DeleteAll <br/> Classe: CategoriasControleRepository <br/> " + ex.Message);
            }

        }

        public static int InsertAll(List<CategoriasControle> list)
        {
            try
            {
                // Null or empty input returns 0 without touching the database.
                if (list == null || list.Count == 0)
                    return 0;

                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: CategoriasControleRepository <br/> " + ex.Message);
            }

        }

        public static List<CategoriasControle> Get()
        {
            // Every row, whatever its GCRecord value.
            List<CategoriasControle> a = db.Table<CategoriasControle>().ToList();
            return a;
        }

        /// <summary>
        /// Flags are checked in priority order Assessment, then Selsavio, then Prediction, so only
        /// the first true flag applies. Returns null when all three are false.
        /// </summary>
        public static List<CategoriasControle> RetornarCategoriaControleTipo(bool Selsavio, bool Prediction, bool Assessment)
        {
            try
            {
                if (Assessment)
                {
                    // Each flag column must equal exactly 1; any other value leaves the row out.
                    return db.Table<CategoriasControle>().Where(x => x.Assessment == 1).ToList();
                }
                else if (Selsavio)
                {
                    return db.Table<CategoriasControle>().Where(x => x.SELSAVIO == 1).ToList();
                }
                else if (Prediction)
                {
                    return db.Table<CategoriasControle>().Where(x => x.Prediction == 1).ToList();
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: CategoriasControleRepository <br/> " + ex.Message);
            }

        }
    }
}
