/*
 * Reads, clears and bulk-inserts ControleConfiguracao rows through the shared ConexaoSQLite.db
 * connection instead of opening its own.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net;
using CalleRo.PCL.Dependency;
using Xamarin.Forms;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class ConfiguracaoControleRepository
    {
        /// <summary>
        /// This is set once, when the class is first used, so it is the same connection object that
        /// ConexaoSQLite holds.
        /// </summary>
        static SQLiteConnection db = ConexaoSQLite.db;
        public static List<ControleConfiguracao> GetControles()
        {
            return db.Table<ControleConfiguracao>().ToList();
        }

        public static ControleConfiguracao GetByCategoriaId(int categoriaId)
        {
            // Returns the first row whose Categoria matches, or null when none does.
            return db.Table<ControleConfiguracao>().Where(cc => cc.Categoria == categoriaId).FirstOrDefault();
        }

        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM ControleConfiguracao");
        }

        

        public static int InsertAll(List<ControleConfiguracao> list)
        {
            try
            {
                // Null or empty input returns 0 without calling the database.
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                return db.InsertAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: InsertAll <br/> Classe: Repository <br/> " + ex.Message);
            }
        }
    }
}
