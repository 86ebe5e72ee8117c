// Stand-in for SQLite.Net-PCL: how entity classes map to tables, and how values are stored and read back.
// Storage kinds follow SQLite.Net-PCL: int/bool/enum -> integer, string -> varchar, double -> float,
// DateTime -> bigint UTC ticks (read back with Kind Utc), byte[] -> blob.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using SQLite.Net.Attributes;

namespace SQLite.Net
{
    /// <summary>
    /// Reflects each entity type once into a cached map of columns, looked up by name ignoring
    /// case, with the first [PrimaryKey] property as key, and turns property values into what a
    /// command binds and back from a reader row, type by type.
    /// </summary>
    internal class Coluna
    {
        public PropertyInfo Propriedade;
        public string Nome;
        public bool PK;
        public bool AutoInc;
        public bool Indexado;

        public object Ler(object obj) => Propriedade.GetValue(obj, null);

        public void Gravar(object obj, object valor) => Propriedade.SetValue(obj, valor, null);

        public string TipoSql()
        {
            var t = Nullable.GetUnderlyingType(Propriedade.PropertyType) ?? Propriedade.PropertyType;
            // Only int, bool, enums, double, string, DateTime and byte[] are mapped in this stub;
            // a long or Guid property throws NotSupportedException here, whereas SQLite.Net-PCL
            // maps those types too.
            if (t == typeof(int) || t == typeof(bool) || t.IsEnum)
                return "integer";
            if (t == typeof(double))
                return "float";
            if (t == typeof(string))
                return "varchar";
            if (t == typeof(DateTime))
                return "bigint";
            if (t == typeof(byte[]))
                return "blob";
            throw new NotSupportedException("Don't know about " + t);
        }
    }

    /// <summary>
    /// Public get/set instance properties (inherited ones too) minus [Ignore]; table and column names are the
    /// class and property names.
    /// </summary>
    internal class Mapeamento
    {
        static readonly ConcurrentDictionary<Type, Mapeamento> cache = new ConcurrentDictionary<Type, Mapeamento>();

        public readonly Type Tipo;
        public readonly string Tabela;
        public readonly List<Coluna> Colunas = new List<Coluna>();
        public readonly Coluna PK;
        readonly Dictionary<string, Coluna> porNome = new Dictionary<string, Coluna>(StringComparer.OrdinalIgnoreCase);

        public static Mapeamento De(Type tipo) => cache.GetOrAdd(tipo, t => new Mapeamento(t));

        Mapeamento(Type tipo)
        {
            Tipo = tipo;
            Tabela = tipo.Name;
            foreach (var p in tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null || p.GetSetMethod() == null)
                    continue;
                if (p.IsDefined(typeof(IgnoreAttribute), true) || porNome.ContainsKey(p.Name))
                    continue;
                var c = new Coluna
                {
                    Propriedade = p,
                    Nome = p.Name,
                    PK = p.IsDefined(typeof(PrimaryKeyAttribute), true),
                    AutoInc = p.IsDefined(typeof(AutoIncrementAttribute), true),
                    Indexado = p.IsDefined(typeof(IndexedAttribute), true)
                };
                Colunas.Add(c);
                porNome[c.Nome] = c;
                if (c.PK && PK == null)
                    PK = c;
            }
        }

        public Coluna Coluna(string nome)
        {
            porNome.TryGetValue(nome, out var c);
            return c;
        }

        public static string Aspas(string nome) => "\"" + nome.Replace("\"", "\"\"") + "\"";
    }

    internal static class Valores
    {
        /// <summary>Value as bound to a command parameter.</summary>
        public static object ParaBanco(object v)
        {
            if (v == null)
                return DBNull.Value;
            if (v is DateTime d)
                return d.ToUniversalTime().Ticks;
            if (v is bool b)
                return b ? 1L : 0L;
            if (v is Enum)
                return Convert.ToInt64(v);
            return v;
        }

        /// <summary>Column i of the current row, converted to the property type t (null for SQL NULL).</summary>
        public static object DoBanco(SqliteDataReader r, int i, Type t)
        {
            if (r.IsDBNull(i))
                return null;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (u == typeof(string))
                return r.GetString(i);
            if (u.IsEnum)
                return Enum.ToObject(u, r.GetInt64(i));
            if (u == typeof(int))
                return unchecked((int)r.GetInt64(i));
            if (u == typeof(bool))
                return r.GetInt64(i) != 0;
            if (u == typeof(double))
                return r.GetDouble(i);
            if (u == typeof(DateTime))
                return new DateTime(r.GetInt64(i), DateTimeKind.Utc);
            if (u == typeof(byte[]))
                return r.GetFieldValue<byte[]>(i);
            throw new NotSupportedException("Don't know how to read " + t);
        }
    }
}
