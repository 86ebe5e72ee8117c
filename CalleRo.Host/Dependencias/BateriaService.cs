// Stand-in for the phone's power service (keeping the screen on); this machine has no screen to dim.
using System;
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    public class BateriaService : IBateriaService
    {
        /// <summary>True once the app asked for the screen to stay on.</summary>
        public bool TelaSempreLigada { get; private set; }

        public void KeepAwake()
        {
            TelaSempreLigada = true;
        }
    }
}
