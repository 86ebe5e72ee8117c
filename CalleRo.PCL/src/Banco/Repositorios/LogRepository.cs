/*
 * Inserts and reads Log rows through the shared connection. It clears the table by deleting every
 * ID up to the current largest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using SQLite.Net;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class LogRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;
        
        public static int Insert(Log Log)
        {
            return db.Insert(Log);
        }

        public static List<Log> GetAll()
        {
            return db.Table<Log>().ToList();
        }
        public static int GetMaiorID()
        {
            try
            {
                // Max on an empty table throws. The catch turns that into 0, so the delete then
                // targets IDs ≤ 0.
                return db.Table<Log>().Max(x => x.ID);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static int DeletarLogsPassados()
        {
            return db.Execute("DELETE FROM Log WHERE ID <= " + GetMaiorID().ToString());
        }
    }
}
