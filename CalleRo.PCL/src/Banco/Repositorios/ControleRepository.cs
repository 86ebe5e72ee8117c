/*
 * Maintains the local Controle table, whose sync replaces rows by deleting and reinserting them,
 * with no date comparison. InserirOuAtualizarSinc removes every stored row whose OID appears
 * anywhere in the incoming list, "D" or not, through DeletarControleOID, and then inserts the
 * non-"D" items. No read here filters on GCRecord. The two category queries take category OIDs
 * from CategoriasControleRepository and keep the controls whose Categoria is among them.
 */
using CalleRo.Domain.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Banco.Repositorios
{
    public static class ControleRepository
    {
        static SQLite.Net.SQLiteConnection db = ConexaoSQLite.db;

        public static List<Controle> GetByCategoriaId(int categoriaId)
        {
            // Returns an empty list when no control belongs to the category.
            return db.Table<Controle>().Where(a => a.Categoria == categoriaId).ToList();
        }

        public static Controle GetByControleId(int controleId)
        {
            // Returns null when no row has this OID.
            return db.Table<Controle>().Where(a => a.OID == controleId).FirstOrDefault();
        }

        public static int DeleteAll()
        {
            return db.Execute("DELETE FROM Controle");
        }

        public static void InserirOuAtualizarSinc(List<Controle> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count() <= 0)
                    return;

                List<Controle> listaIns_Atu = Lista.Where(x => x.Acao != "D").ToList();

                /////Pegar lista e Deletar os registros.
                DeletarControleOID(Lista);

                // For example, an incoming OID 5 marked "D" and OID 7 marked otherwise deletes
                // rows 5 and 7, then inserts only 7.
                InsertAll(listaIns_Atu);
            }
            catch (Exception e)
            {
                throw new Exception("Método: InserirOuAtualizarSinc <br/> Classe: ControleRepository <br/> " + e.Message);
            }
        }

        public static int DeletarControleOID(List<Controle> Lista)
        {
            try
            {
                if (Lista == null || Lista.Count <= 0)
                    return 0;

                List<int> Ids = Lista.Select(Y => Y.OID).ToList();
                // Builds one "?" placeholder per OID, so three OIDs give "?,?,?" and the values
                // are bound as parameters instead of being written into the SQL text.
                string sqlWhereInClause = string.Join(",", Ids.Select(x => "?").ToList());

                // The OIDs are bound as strings, and a repeated OID simply repeats a placeholder.
                // The return value is the number of rows deleted.
                return db.Execute("Delete from Controle where OID in (" + sqlWhereInClause + ")", Ids.Select(x => x.ToString()).ToArray());

            }
            catch (Exception e)
            {
                throw new Exception("Método: DeleteAll <br/> Classe: CategoriasControleRepository <br/> " + e.Message);
            }

        }

        public static int InsertAll(List<Controle> list)
        {

            try
            {
                if (list == null || list.Count == 0)
                    return 0;

                // Returns the count of inserted rows. An insert that fails surfaces as the wrapped
                // exception below.
                return db.InsertAll(list);
            }
            catch (Exception e)
            {
                throw new Exception("Método: InsertAll <br/> Classe: ControleRepository <br/> " + e.Message);
            }
        }

        public static List<Controle> Get()
        {
            return db.Table<Controle>().ToList();
        }

        public static List<Controle> GetControlesSELSAVIO()
        {
            try
            {
                // The three flags select which categories count here; only their OIDs are kept for
                // the filter.
                List<CategoriasControle> currentCategory = CategoriasControleRepository.RetornarCategoriaControleTipo(true, false, false);

                List<int> OIDs = currentCategory.Select(x => x.OID).ToList();

                return db.Table<Controle>().Where(x => OIDs.Contains(x.Categoria)).ToList();
            }
            catch (Exception e)
            {
                throw new Exception("Método: GetControlesSELSAVIO <br/> Classe: ControleRepository <br/> " + e.Message);
            }
        }

        public static List<Controle> GetControlesAssessment()
        {
            try
            {
                // Same lookup as GetControlesSELSAVIO, with the third flag set instead of the
                // first.
                List<CategoriasControle> currentCategory = CategoriasControleRepository.RetornarCategoriaControleTipo(false, false, true);
                List<int> OIDs = currentCategory.Select(x => x.OID).ToList();
                return db.Table<Controle>().Where(x => OIDs.Contains(x.Categoria)).ToList();
            }
            catch (Exception e)
            {
                throw new Exception("Método: GetControlesSELSAVIO <br/> Classe: GetControlesAssessment <br/> " + e.Message);
            }
        }
    }
}
