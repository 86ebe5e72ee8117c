// Stand-in for SQLite.Net-PCL's SQLite.Net.SQLiteConnection (the package is not served): a small ORM
// over Microsoft.Data.Sqlite with only the members the app calls. Anonymous "?" placeholders are
// rewritten to named parameters; transactions are deferred SAVEPOINTs (they nest and take no lock
// until the first write, so other connections to the same file can keep writing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    public class SQLiteConnection : IDisposable
    {
        // Several connections to one file are open at once (shared static one, one per repository
        // instance, the sync's own): a writer waits this long for another's lock before failing.
        const int EsperaSegundos = 30;

        readonly SqliteConnection conexao;
        readonly object trava = new object();
        int nivelTransacao;

        public SQLiteConnection(ISQLitePlatform platform, string databasePath)
        {
            var cs = new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Pooling = false,
                DefaultTimeout = EsperaSegundos
            };
            conexao = new SqliteConnection(cs.ToString());
            conexao.Open();
            using (var cmd = conexao.CreateCommand())
            {
                cmd.CommandText = "PRAGMA busy_timeout = " + (EsperaSegundos * 1000);
                cmd.ExecuteNonQuery();
            }
        }

        public TableQuery<T> Table<T>() where T : class
        {
            return new TableQuery<T>(this);
        }

        public T Find<T>(object pk) where T : class
        {
            var map = Mapeamento.De(typeof(T));
            if (map.PK == null)
                throw new NotSupportedException("Cannot find " + map.Tabela + ": it has no PK");
            var sql = "select * from " + Mapeamento.Aspas(map.Tabela) + " where " + Mapeamento.Aspas(map.PK.Nome) + " = ? limit 1";
            return Query<T>(sql, pk).FirstOrDefault();
        }

        public int Insert(object obj)
        {
            return Inserir(obj, false);
        }

        public int InsertAll(IEnumerable objects, bool runInTransaction = true)
        {
            return ParaCada(objects, runInTransaction, o => Inserir(o, false));
        }

        public int InsertOrReplaceAll(IEnumerable objects)
        {
            return ParaCada(objects, true, o => Inserir(o, true));
        }

        public int Update(object obj)
        {
            if (obj == null)
                return 0;
            var map = Mapeamento.De(obj.GetType());
            if (map.PK == null)
                throw new NotSupportedException("Cannot update " + map.Tabela + ": it has no PK");
            var cols = map.Colunas.Where(c => c != map.PK).ToList();
            if (cols.Count == 0)
                return 0;
            var sql = "update " + Mapeamento.Aspas(map.Tabela) + " set "
                + string.Join(", ", cols.Select(c => Mapeamento.Aspas(c.Nome) + " = ?"))
                + " where " + Mapeamento.Aspas(map.PK.Nome) + " = ?";
            var args = cols.Select(c => c.Ler(obj)).Concat(new[] { map.PK.Ler(obj) }).ToArray();
            return Execute(sql, args);
        }

        public int UpdateAll(IEnumerable objects, bool runInTransaction = true)
        {
            return ParaCada(objects, runInTransaction, Update);
        }

        public int Delete(object objectToDelete)
        {
            var map = Mapeamento.De(objectToDelete.GetType());
            if (map.PK == null)
                throw new NotSupportedException("Cannot delete " + map.Tabela + ": it has no PK");
            var sql = "delete from " + Mapeamento.Aspas(map.Tabela) + " where " + Mapeamento.Aspas(map.PK.Nome) + " = ?";
            return Execute(sql, map.PK.Ler(objectToDelete));
        }

        public int Execute(string query, params object[] args)
        {
            lock (trava)
            {
                using (var cmd = Comando(query, args))
                    return cmd.ExecuteNonQuery();
            }
        }

        public List<T> Query<T>(string query, params object[] args) where T : class
        {
            var map = Mapeamento.De(typeof(T));
            var lista = new List<T>();
            lock (trava)
            {
                using (var cmd = Comando(query, args))
                using (var r = cmd.ExecuteReader())
                {
                    var cols = new Coluna[r.FieldCount];
                    for (int i = 0; i < cols.Length; i++)
                        cols[i] = map.Coluna(r.GetName(i));
                    while (r.Read())
                    {
                        var obj = (T)Activator.CreateInstance(typeof(T));
                        for (int i = 0; i < cols.Length; i++)
                        {
                            if (cols[i] == null)
                                continue;
                            var v = Valores.DoBanco(r, i, cols[i].Propriedade.PropertyType);
                            if (v != null)
                                cols[i].Gravar(obj, v);
                        }
                        lista.Add(obj);
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Creates the table if missing, adds columns the class has but the table lacks, and an index for
        /// each [Indexed] property.
        /// </summary>
        public void CreateTable<T>() where T : class
        {
            // This returns nothing, while the library's CreateTable returns an int.
            var map = Mapeamento.De(typeof(T));
            var tabela = Mapeamento.Aspas(map.Tabela);
            var defs = map.Colunas.Select(c => Mapeamento.Aspas(c.Nome) + " " + c.TipoSql()
                + (c.PK ? " primary key" : "") + (c.AutoInc ? " autoincrement" : "") + (c.PK ? " not null" : ""));
            lock (trava)
            {
                Execute("create table if not exists " + tabela + " (" + string.Join(", ", defs) + ")");

                var existentes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var cmd = Comando("pragma table_info(" + tabela + ")", null))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        existentes.Add(r.GetString(r.GetOrdinal("name")));
                foreach (var c in map.Colunas.Where(c => !existentes.Contains(c.Nome)))
                    Execute("alter table " + tabela + " add column " + Mapeamento.Aspas(c.Nome) + " " + c.TipoSql());

                foreach (var c in map.Colunas.Where(c => c.Indexado))
                    Execute("create index if not exists " + Mapeamento.Aspas(map.Tabela + "_" + c.Nome)
                        + " on " + tabela + " (" + Mapeamento.Aspas(c.Nome) + ")");
            }
        }

        /// <summary>
        /// This returns nothing, while the library's DropTable returns an int.
        /// </summary>
        public void DropTable<T>() where T : class
        {
            Execute("drop table if exists " + Mapeamento.Aspas(Mapeamento.De(typeof(T)).Tabela));
        }

        /// <summary>
        /// Runs action inside a SAVEPOINT: released when it returns, rolled back (and the exception
        /// rethrown) when it throws. Nested calls nest savepoints.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            string ponto;
            lock (trava)
            {
                ponto = "S" + (++nivelTransacao);
                Execute("savepoint " + ponto);
            }
            try
            {
                action();
            }
            catch (Exception)
            {
                lock (trava)
                {
                    nivelTransacao--;
                    Execute("rollback to " + ponto);
                    Execute("release " + ponto);
                }
                throw;
            }
            lock (trava)
            {
                nivelTransacao--;
                Execute("release " + ponto);
            }
        }

        public void Dispose()
        {
            conexao.Dispose();
        }

        internal List<T> Consultar<T>(string sql, List<object> args) where T : class
        {
            return Query<T>(sql, args.ToArray());
        }

        internal long Escalar(string sql, List<object> args)
        {
            lock (trava)
            {
                using (var cmd = Comando(sql, args.ToArray()))
                    return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        int Inserir(object obj, bool substituir)
        {
            if (obj == null)
                return 0;
            var map = Mapeamento.De(obj.GetType());
            var cols = map.Colunas.Where(c => substituir || !c.AutoInc).ToList();
            var sql = (substituir ? "insert or replace into " : "insert into ") + Mapeamento.Aspas(map.Tabela)
                + (cols.Count == 0 ? " default values"
                    : " (" + string.Join(", ", cols.Select(c => Mapeamento.Aspas(c.Nome))) + ") values ("
                      + string.Join(", ", cols.Select(c => "?")) + ")");
            lock (trava)
            {
                int n = Execute(sql, cols.Select(c => c.Ler(obj)).ToArray());
                var auto = map.Colunas.FirstOrDefault(c => c.AutoInc);
                if (auto != null)
                {
                    var id = Escalar("select last_insert_rowid()", new List<object>());
                    auto.Gravar(obj, Convert.ChangeType(id, Nullable.GetUnderlyingType(auto.Propriedade.PropertyType) ?? auto.Propriedade.PropertyType));
                }
                return n;
            }
        }

        int ParaCada(IEnumerable objects, bool emTransacao, Func<object, int> acao)
        {
            int total = 0;
            if (emTransacao)
                RunInTransaction(() => { foreach (var o in objects) total += acao(o); });
            else
                foreach (var o in objects) total += acao(o);
            return total;
        }

        /// <summary>Command with each anonymous "?" (outside quotes and comments) bound as @p0, @p1, ...</summary>
        SqliteCommand Comando(string sql, object[] args)
        {
            var cmd = conexao.CreateCommand();
            var texto = new StringBuilder(sql.Length + 16);
            int n = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char ch = sql[i];
                if (ch == '\'' || ch == '"' || ch == '`' || ch == '[')
                {
                    char fim = ch == '[' ? ']' : ch;
                    int j = sql.IndexOf(fim, i + 1);
                    if (j < 0) j = sql.Length - 1;
                    texto.Append(sql, i, j - i + 1);
                    i = j;
                }
                else if (ch == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    int j = sql.IndexOf('\n', i);
                    if (j < 0) j = sql.Length - 1;
                    texto.Append(sql, i, j - i + 1);
                    i = j;
                }
                else if (ch == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int j = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    j = j < 0 ? sql.Length - 1 : j + 1;
                    texto.Append(sql, i, j - i + 1);
                    i = j;
                }
                else if (ch == '?')
                {
                    texto.Append("@p").Append(n++);
                }
                else
                {
                    texto.Append(ch);
                }
            }
            cmd.CommandText = texto.ToString();
            if (args != null)
                for (int k = 0; k < args.Length && k < n; k++)
                    cmd.Parameters.AddWithValue("@p" + k, Valores.ParaBanco(args[k]));
            return cmd;
        }
    }
}
