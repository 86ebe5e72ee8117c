/*
 * Groups Unidade items under a Hierarquia label; Tarefas returns this same list.
 */
using System.Collections.Generic;

namespace CalleRo.PCL.Pages
{
    public class HierarquiaETarefas: List<Unidade>
    {
        public string Hierarquia { get; set; }
        public List<Unidade> Tarefas { get {return this;} }
    }
}
