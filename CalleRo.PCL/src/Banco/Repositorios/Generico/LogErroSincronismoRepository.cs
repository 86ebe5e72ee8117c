/*
 * Reads and inserts LogErroSincronismo rows through the connection taken from ConexaoSQLite.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios.Generico
{
    public static class LogErroSincronismoRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;

        #region MÉTODOS

        public static List<LogErroSincronismo> RetornarLogErroSincronismo()
        {
            return db.Table<LogErroSincronismo>().Take(5).OrderByDescending(dt => dt.IDLogErroSincronismo).ToList();
        }

        /// <summary>
        /// The row with the highest IDLogErroSincronismo is returned, or null when the table has no
        /// rows.
        /// </summary>
        public static LogErroSincronismo RetornarUltimoLog()
        {
            return db.Table<LogErroSincronismo>().OrderByDescending(dt => dt.IDLogErroSincronismo).FirstOrDefault();
        }

        /// <summary>
        /// Returns the row count SQLite.Net reports for the insert, normally 1.
        /// </summary>
        public static int Insert(LogErroSincronismo entity)
        {
            return db.Insert(entity);
        }
        #endregion
    }
}
