/*
 * Merges UnidadeSequencia rows by OID within one Tipo and tracks which rows still need sending
 * through the Enviado flag. RetornarUnidadeSequenciaEnvio reads the pending rows, and the
 * AtualizarSequenciasParaEnviado overloads mark them as sent.
 */
using CalleRo.Domain.Entidades;
using SQLite.Net;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class UnidadeSequenciaRepository
    {
        static SQLiteConnection db = ConexaoSQLite.db;

        public static List<UnidadeSequencia> GetAll()
        {
            return db.Table<UnidadeSequencia>().ToList();
        }

        public static void InserirOuAlterar(List<UnidadeSequencia> UnidadeSeq)
        {
            if (UnidadeSeq == null || UnidadeSeq.Count == 0)
                return;

            // Only stored rows of the first item's Tipo are loaded. An item with another Tipo
            // therefore never finds a match and is inserted.
            var Tipo = UnidadeSeq[0].Tipo;
           
            var Comp = db.Query<UnidadeSequencia>("SELECT * FROM UnidadeSequencia WHERE Tipo = ?", Tipo);

            List<UnidadeSequencia> Up = new List<UnidadeSequencia>();
            List<UnidadeSequencia> Ins = new List<UnidadeSequencia>();

            foreach (var unidade in UnidadeSeq)
            {
                if (Comp.Any(x => x.OID == unidade.OID))
                    Up.Add(unidade);
                else
                    Ins.Add(unidade);

            }

            foreach (var item in Up)
            {
                db.Update(item);
            }

            foreach (var item in Ins)
            { 
                var List = GetAll();

                db.Insert(item);
            }

        }


        public static List<UnidadeSequencia> RetornarUnidadeSequenciaEnvio()
        {
            // Enviado 0 marks rows that have not been sent yet.
            return db.Query<UnidadeSequencia>("SELECT * FROM UnidadeSequencia WHERE Enviado = ?", 0);            
        }

        public static void AtualizarSequenciasParaEnviado()
        {
            // Marks every pending row, including any added after RetornarUnidadeSequenciaEnvio was
            // read.
            db.Execute("Update UnidadeSequencia SET Enviado = 1 WHERE Enviado = 0");
        }

        public static void AtualizarSequenciasParaEnviado(List<UnidadeSequencia> Sequencias)
        {
            // Throws on an empty list, and each row is matched by its own Tipo.
            string TipoUnidade = Sequencias[0].Tipo;
            foreach (var Item in Sequencias)
            {
                db.Execute("Update UnidadeSequencia SET Enviado = 1 WHERE Tipo = ? AND Enviado = 0 AND OID = ?", Item.Tipo, Item.OID);
            }
        }
    }
}
