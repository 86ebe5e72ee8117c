/*
 * Reads and writes the Variaveis table on the connection held in db. Get returns the first stored
 * row, or null when the table is empty.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class VariaveisRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;

        public static Variaveis Get()
        {
            return db.Table<Variaveis>().FirstOrDefault();
        }

        public static Variaveis GetById(int variavelId)
        {
            return db.Table<Variaveis>().Where(v => v.VariaveisId == variavelId).FirstOrDefault();
        }

        public static int Insert(Variaveis Variaveis)
        {
            // The count returned by db.Insert is cast to int.
            return (int)db.Insert(Variaveis);
        }

        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM " + "Variaveis");
        }
    }
}
