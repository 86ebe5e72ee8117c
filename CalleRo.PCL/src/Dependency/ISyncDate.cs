/*
 * Contract that reads the last sync as a string and records a new one.
 */
using System;

namespace CalleRo.PCL.Dependency
{
    public interface ISyncDate
    {
        String LeUltimoSync();

        void SetaUltimoSync();
    }
}
