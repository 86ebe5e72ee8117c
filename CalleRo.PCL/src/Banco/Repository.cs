/*
 * Opens SQLite connections to banco.db3 in the platform directory supplied through
 * DependencyService. ConexaoSQLite keeps one static connection for callers such as the static
 * repositories. Each Repository<T> instance opens its own connection to the same file and closes
 * it in Dispose. Repository<T> maps CRUD and bulk calls for one table directly onto SQLite.Net.
 */
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CalleRo.PCL.Dependency;
using Xamarin.Forms;
using System.IO;
using CalleRo.Domain.Interfaces;

namespace CalleRo.PCL.Banco
{
    public static class ConexaoSQLite
    {
        private  static SQLiteConnection GerarConexao()
        {
            var interfaceBanco = DependencyService.Get<ISQLiteFile>();
            var conexao = new SQLiteConnection(interfaceBanco.Platforma, Path.Combine(interfaceBanco.DiretorioDb, "banco.db3"));
            return conexao;
        }

        /// <summary>
        /// This is built by the type initializer on first access to ConexaoSQLite, so an
        /// ISQLiteFile implementation must already be registered with DependencyService by then.
        /// </summary>
        public static SQLiteConnection db = GerarConexao();

    }

    public class Repository<T> : IDisposable, IRepository<T> where T : class, new()
    {

        protected SQLiteConnection db;

        public Repository()
        {
            var sqliteFile = DependencyService.Get<ISQLiteFile>();
            // Uses the same path rule as GerarConexao, so both kinds of connection point at one
            // database file.
            db = new SQLiteConnection(sqliteFile.Platforma, Path.Combine(sqliteFile.DiretorioDb, "banco.db3"));

        }

        public virtual List<T> Get()
        {
            return db.Table<T>().ToList();
        }

        public T Get(int id)
        {
            // Looks up a row by primary key; SQLite.Net returns null when no row has that key.
            return db.Find<T>(id);
        }

        /// <summary>
        /// TValue is the type of the sort key; rows are filtered first and then returned in
        /// ascending order of that key.
        /// </summary>
        public List<T> Get<TValue>(Expression<Func<T, bool>> predicate, Expression<Func<T, TValue>> orderBy)
        {
            return db.Table<T>().Where(predicate).OrderBy(orderBy).ToList();
        }

        public T Get(Expression<Func<T, bool>> predicate)
        {
            return db.Table<T>().Where(predicate).FirstOrDefault();
        }

        public int Insert(T entity)
        {
            return db.Insert(entity);
        }

        public int Delete(T entity)
        {
            if (entity == null)
            {
                return 0;
            }

            return db.Delete(entity);
        }

        public int Update(T entity)
        {
            return db.Update(entity);
        }

        public int UpdateAll(List<T> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return 0;
                }
                // Returns the count that SQLite.Net reports; any failure is rethrown as a plain
                // Exception carrying only the method, the class and the original message.
                return db.UpdateAll(list);
            }
            catch (Exception ex)
            {
                throw new Exception("Método: UpdateAll <br/> Classe: Repository <br/> " + ex.Message);
            }
            
        }

        public int InsertAll(List<T> list)
        {
            try
            {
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

        public int InsertOrReplaceAll(List<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            // Rows whose primary key already exists are replaced instead of causing a failure.
            return db.InsertOrReplaceAll(list);
        }

        public void DeletarTudo()
        {
            db.Execute("");
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
