/*
 * Turns monthly risk summaries into the data behind risk charts. RetornarClasses filters matrix
 * classes by type, and RetornarSumarioClasses and RetornarSumarioData bucket summaries by class or
 * by period. RetornarClassesData then walks those buckets and builds OxyItem points through
 * RetornarOxyItem, labelled with year numbers or with month names from RetornarMesDescricao. Every
 * result is built fresh from the arguments, and no state is kept between calls. Most methods catch
 * an exception only to throw it again, so failures still reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Entidades.Graficos;
using CalleRo.Domain.Entidades.ObjetosConsulta;
using CalleRo.PCL.Langs;

namespace CalleRo.PCL.Auxiliar
{
    public static class AuxiliarFatorRisco
    {

        /// <summary>
        /// Retorna Lista de Classes a partir do Tipo(Probabilidade/Severidade)
        /// </summary>
        /// <returns></returns>
        public static List<MatrizRisco> RetornarClasses(int Tipo, List<MatrizRisco> Classes)
        {
            try
            {
                // A null class list gives an empty list instead of an exception, and an empty list
                // also gives an empty result.
                if (Classes == null)
                    return new List<MatrizRisco>();

                // Tipo 1 selects the probability classes and Tipo 2 the severity classes, as
                // RetornarValorMatrizRisco uses them; matching classes keep their input order.
                return Classes.Where(X => X.Tipo == Tipo).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Retorma os Sumarios Mensais por Classe de determinado Atributo (Probabilidade/Severidade)
        /// </summary>
        /// <param name="Sumarios"></param>
        /// <param name="Matrizes"></param>
        /// <returns></returns>
        public static List<ClasseSumario> RetornarSumarioClasses(List<SumarioMensal> Sumarios, List<MatrizRisco> Matrizes)
        {
            try
            {
                // There is one ClasseSumario per matrix, in the order of Matrizes. A class with no
                // summaries still appears with an empty Sumarios list, and a summary whose Classe
                // matches no OID is left out. A null Matrizes throws at once; a null Sumarios
                // throws once there is at least one matrix.
                List<ClasseSumario> Resultado = new List<ClasseSumario>();

                //Para cada Classe
                foreach (MatrizRisco Matriz in Matrizes)
                {
                    ClasseSumario ClasseSumario = new ClasseSumario();
                    ClasseSumario.Classe = Matriz.OID;
                    // Matching is by OID equality, so a summary lands in more than one bucket only
                    // when several matrices share the same OID.
                    ClasseSumario.Sumarios = Sumarios.Where(Y => Y.Classe == Matriz.OID ).ToList();
                    Resultado.Add(ClasseSumario);
                }                
                return Resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método que retorna os Sumarios agrupados por Data para determinado ano + média ano anteior
        /// </summary>
        /// <param name="Sumarios"></param>
        /// <param name="Ano"></param>
        /// <returns></returns>
        public static List<ClasseSumario> RetornarSumarioData(List<SumarioMensal> Sumarios, int Ano)
        {
            try
            {
                // The result is one entry per earlier year that has data, oldest first, followed
                // by exactly twelve month entries for Ano, including months with no summaries.
                // Example: summaries in 2019, 2020 and 2021 with Ano 2021 give 2019, 2020, then
                // January to December 2021, fourteen entries. Summaries dated after Ano are
                // ignored.
                List<ClasseSumario> Resultado = new List<ClasseSumario>();

                //Para cada Anos Anteriores
                foreach (var AnoAnterior in Sumarios.Where(X => X.MesAno.Year < Ano).
                    GroupBy(Z => Z.MesAno.Year).
                    Select(Y => Y.First()).OrderBy(y => y.MesAno.Year).Select(x => x.MesAno.Year).ToList())
                {
                    ClasseSumario ClasseSumario = new ClasseSumario();
                    // An earlier year is dated the first of December of that year at 01:01:01, so
                    // its Data falls before January of Ano, yet the entry still holds every
                    // summary of that year, not only December's.
                    ClasseSumario.Data = new DateTime(AnoAnterior, 12, 1, 1, 1, 1);
                    ClasseSumario.Sumarios = Sumarios.Where(Y => Y.MesAno.Year == AnoAnterior).ToList();
                    Resultado.Add(ClasseSumario);
                }

                //Para cada mes
                for (int i = 1; i < 13; i++)
                {
                    ClasseSumario ClasseSumario = new ClasseSumario();
                    ClasseSumario.Data = new DateTime(Ano, i, 1, 1, 1, 1);
                    ClasseSumario.Sumarios = Sumarios.Where(Y => Y.MesAno.Year == Ano && Y.MesAno.Month == i).ToList();
                    Resultado.Add(ClasseSumario);
                }

                return Resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Retorna lista de OxyItens (pronto para plotar grafico de comparação Presente/Futuro) com a soma dos sumarios passados por parametro + espaço vasio caso não tenha sumario no mês
        /// </summary>
        public static List<OxyItem> RetornarClassesData(List<ClasseSumario> Sumarios, int Ano, List<int> AnosAnteriores)
        {
            try
            {
                // Null or empty input returns null rather than an empty list, so callers must
                // check for null.
                if (Sumarios == null || Sumarios.Count == 0)
                    return null;

                // Each class contributes AnosAnteriores.Count items followed by twelve month
                // items, in class order. With two classes and AnosAnteriores {2019, 2020} the
                // result has 2 × (2 + 12) = 28 items.
                List<OxyItem> Resultado = new List<OxyItem>();

                //Percorre lista de classes, cada classe no eixo X
                foreach (var Classe in Sumarios)
                {
                    //Lista ainda não processados
                    List<SumarioMensal> Naoprocessados = Classe.Sumarios;

                    //Caso seja anos anteriores, para cada ano, calcula os sumarios e cria um OxyItem
                    if (AnosAnteriores != null && AnosAnteriores.Count > 0)
                    {
                        foreach (var AnoAtual in AnosAnteriores)
                        {
                            // Only summaries dated in December of that earlier year are summed, so
                            // summaries from its other months do not count toward its item.
                            List<SumarioMensal> Processados = Naoprocessados.Where(X => X.MesAno.Year == AnoAtual && X.MesAno.Month == 12).ToList();
                            // A year with no December summary still gets a zero item, dated
                            // January 1 of that year and labelled with the year, keeping one slot
                            // per listed year.
                            if (Processados != null && Processados.Count > 0)
                            {
                                // The item takes the first matching summary's date and is labelled
                                // with the year number.
                                OxyItem Item = RetornarOxyItem(Processados, Processados[0].MesAno, Processados[0].MesAno.Year.ToString());
                                Resultado.Add(Item);
                            }
                            else
                            {
                                //Cria OxyItem vazio com uma legenda
                                OxyItem Item = RetornarOxyItem(null, new DateTime(AnoAtual, 1, 1), AnoAtual.ToString());
                                Resultado.Add(Item);
                            }
                        }

                    }

                    //Para cada mês, calcula os sumarios e cria um OxyItem
                    for (int i = 1; i < 13; i++)
                    {
                        // The month filter also requires Ano, so summaries from other years in the
                        // same class are skipped here.
                        List<SumarioMensal> Processados = Naoprocessados.Where(X => X.MesAno.Month == i && X.MesAno.Year == Ano).ToList();
                        if (Processados == null || Processados.Count == 0)
                        {
                            // An empty month yields a zero item dated the first of that month and
                            // labelled with its month name, so every class always has twelve month
                            // slots.
                            OxyItem Item = RetornarOxyItem(null, new DateTime(Ano, i, 1), RetornarMesDescricao(i));
                            Resultado.Add(Item);
                        }
                        else
                        {
                            OxyItem Item = RetornarOxyItem(Processados, Processados[0].MesAno, RetornarMesDescricao(Processados[0].MesAno.Month));
                            Resultado.Add(Item);
                        }
                    }
                }

                return Resultado;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Método que recebe uma lista de sumarios para apenas uma variavel do eixo X e retorna o oxyItem com a soma presente/futura
        /// </summary>
        public static OxyItem RetornarOxyItem(List<SumarioMensal> SumariosAtuais, DateTime Data, string Legenda)
        {
            try
            {
                // Null or empty input gives zero for both totals; otherwise each is a plain sum.
                // Example: QtdePresente 3 and 4 with QtdeFuturo 1 and 2 give Presente 7 and Futuro
                // 3. A total beyond int range makes LINQ's Sum throw OverflowException, which is
                // rethrown.
                int Presente = (SumariosAtuais != null && SumariosAtuais.Count > 0 ? SumariosAtuais.Sum(Y => Y.QtdePresente) : 0);
                int Futuro = (SumariosAtuais != null && SumariosAtuais.Count > 0 ? SumariosAtuais.Sum(Y => Y.QtdeFuturo) : 0);
                OxyItem Item = new OxyItem() { Presente = Presente, Futuro = Futuro, Legenda = Legenda, Data = Data };
                return Item;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns Presente unchanged; Futuro and Temporalidade have no effect on the result.
        /// </summary>
        public static int RetornarValorTemporalidade(int Presente, int Futuro, int Temporalidade)
        {
            return Presente;
        }

        /// <summary>
        /// Works like RetornarValorTemporalidade, for doubles: the result is always Presente.
        /// </summary>
        public static double RetornarFatorTemporalidade(double Presente, double Futuro, int Temporalidade)
        {
            return Presente;
        }

        /// <summary>
        /// Retorna descrição mês
        /// </summary>
        /// <param name="Mes"></param>
        /// <returns></returns>
        public static string RetornarMesDescricao(int Mes)
        {
            // Months 1 to 12 map to the localized text keys lblMes_1 through lblMes_12.
            switch (Mes)
            {
                case 1:
                    {
                        return LangHelperPCL.GetText("lblMes_1");
                    }
                case 2:
                    {
                        return LangHelperPCL.GetText("lblMes_2");
                    }
                case 3:
                    {
                        return LangHelperPCL.GetText("lblMes_3");
                    }
                case 4:
                    {
                        return LangHelperPCL.GetText("lblMes_4");
                    }
                case 5:
                    {
                        return LangHelperPCL.GetText("lblMes_5");
                    }
                case 6:
                    {
                        return LangHelperPCL.GetText("lblMes_6");
                    }
                case 7:
                    {
                        return LangHelperPCL.GetText("lblMes_7");
                    }
                case 8:
                    {
                        return LangHelperPCL.GetText("lblMes_8");
                    }
                case 9:
                    {
                        return LangHelperPCL.GetText("lblMes_9");
                    }
                case 10:
                    {
                        return LangHelperPCL.GetText("lblMes_10");
                    }
                case 11:
                    {
                        return LangHelperPCL.GetText("lblMes_11");
                    }
                case 12:
                    {
                        return LangHelperPCL.GetText("lblMes_12");
                    }
            }
            // Any value outside 1 to 12, such as 0 or 13, returns the literal text "erro" instead
            // of throwing.
            return "erro";
        }


        /// <summary>
        /// Reads the summaries and classes from Retorno and walks every severity-by-probability
        /// pair; a null Retorno throws before the loops start.
        /// </summary>
        public static void RetornarValorMatrizRisco(EvolucaoSELSAVIO Retorno, int Probabilidade, int Severidade)
        {
            try
            {
                List<SumarioMensal> Sumarios = Retorno.Sumarios;
                // The sizes of these two filtered lists set how many times the nested loops below
                // run.
                List<MatrizRisco> ClassesProbabilidades = RetornarClasses(1, Retorno.Classes);
                List<MatrizRisco> ClassesSeveridades = RetornarClasses(2, Retorno.Classes);

                //Loop do Y, Severidade
                for (int y = 0; y < ClassesSeveridades.Count; y++)
                {
                    //Loop de X, Probabilidade
                    for (int x = 0; x < ClassesProbabilidades.Count; x++)
                    {
                        // Takes the first January summary whose Probabilidade and Severidade equal
                        // the method's arguments. A null Sumarios throws here, but only when both
                        // class lists are non-empty.
                        SumarioMensal Processar = Sumarios.Where(Y => Y.Probabilidade == Probabilidade && Y.Severidade == Severidade && Y.MesAno.Month == 1).FirstOrDefault();
                        if (Processar != null)
                        {
                            int ValorAtual = RetornarValorTemporalidade(Processar.QtdePresente, Processar.QtdeFuturo, 1);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
