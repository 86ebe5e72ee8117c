/*
 * Contract exposing the database directory path and an ISQLitePlatform from SQLite.Net.
 */
using SQLite.Net.Interop;
using System;

namespace CalleRo.PCL.Dependency
{
    public interface ISQLiteFile
    {
        String DiretorioDb { get; }

        ISQLitePlatform Platforma { get; }
    }
}
