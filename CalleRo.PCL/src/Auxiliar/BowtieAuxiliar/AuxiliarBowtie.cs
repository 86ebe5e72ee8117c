/*
 * Groups bowtie records for display. AgruparBowTieUnidade groups by unidade with Tipo 1, and
 * AgruparBowTie groups by bowtie with Tipo 2. Each group carries its records, their count and a
 * background colour that RetornarCorBowtie derives from their conformidade values and dates.
 * Groups come out in the order their key first appears in the input. A failure while grouping,
 * including a null list, is rethrown as a new Exception carrying the original message.
 */
using CalleRo.Domain.Entidades.BowtieEntidades;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleRo.PCL.Auxiliar.BowtieAuxiliar
{
    public static class AuxiliarBowtie
    {
        public static List<BowtieGroup> AgruparBowTieUnidade(List<Bowtie> Lista)
        {
            try
            {
                List<BowtieGroup> Listagrupo = Lista.GroupBy(
                       map => map.unidade,
                       uni => uni,
                       ((a, b) => new BowtieGroup
                       {
                           Descricao = a,
                           BowTies = b.ToList(),
                           Tipo = 1,
                           Quantidade = b.ToList().Count(),
                           CorFundo = RetornarCorBowtie(b.ToList())
                       })


                       ).ToList();
                return Listagrupo;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro classe AuxiliarBowtie - Metodo AgruparBowTieUnidade " + ex.Message);
            }

        }

        public static List<BowtieGroup> AgruparBowTie(List<Bowtie> Lista)
        {
            try
            {
                List<BowtieGroup> Listagrupo = Lista.GroupBy(
                       map => map.bowtie,
                       uni => uni,
                       ((a, b) => new BowtieGroup
                       {
                           Descricao = a,
                           BowTies = b.ToList(),
                           Tipo = 2,
                           Quantidade = b.ToList().Count(),
                           CorFundo = RetornarCorBowtie(b.ToList())
                       })


                       ).ToList();
                return Listagrupo;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro classe AuxiliarBowTie - Metodo AgruparBowTieUnidade " + ex.Message);
            }

        }


        public static string RetornarCorBowtie(List<Bowtie> Lista)
        {
            string Branco = "#BDBDBD";
            string Vermelho = "#FF5F58";
            string Verde = "#41A141";

            try
            {
                // The rules are checked in order, so red beats green: one record with conformidade
                // 1 among many with 0 makes the group Vermelho. A record with conformidade 3 turns
                // it Vermelho only when its data is already past; otherwise that record decides
                // nothing. An empty list falls to Branco.
                if (Lista.Count > 0)
                {
                    if (Lista.Exists(x => x.data < DateTime.Now && x.conformidade == 3))
                        return Vermelho;
                    else if (Lista.Exists(x => x.conformidade == 1 || x.conformidade == 2))
                        return Vermelho;
                    else if (Lista.Exists(x => x.conformidade == 0))
                        return Verde;
                    else
                        return Branco;
                }
                else
                    return Branco;

            }
            catch (Exception ex)
            {

                // A null list, or any other failure, also yields Branco instead of an exception.
                return Branco;
            }
        }
    }
}
