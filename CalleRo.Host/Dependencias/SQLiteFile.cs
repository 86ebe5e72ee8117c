using System;
using CalleRo.PCL.Dependency;
using SQLite.Net.Interop;

namespace CalleRo.Host.Dependencias
{
    /// <summary>The database folder (banco.db3 goes in it) and this machine's SQLite platform.</summary>
    public class SQLiteFile : ISQLiteFile
    {
        public SQLiteFile(string pasta)
        {
            DiretorioDb = pasta;
        }

        public String DiretorioDb { get; }

        public ISQLitePlatform Platforma { get; } = new PlataformaSQLite();
    }

    /// <summary>
    /// The SQLite platform of this machine: the native SQLite that Microsoft.Data.Sqlite brings,
    /// which the SQLite.Net stand-in's connection uses by itself.
    /// </summary>
    public class PlataformaSQLite : ISQLitePlatform
    {
    }
}
