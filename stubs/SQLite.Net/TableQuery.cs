// Stand-in for SQLite.Net-PCL's SQLite.Net.TableQuery<T>: Where/OrderBy/Take are kept and turned into
// one SQL select when the query is enumerated (so Take(5).OrderByDescending(x) is "order by x desc
// limit 5", and "!= ''" keeps SQL's NULL semantics). Anything else (Select, Max, ...) is LINQ to
// objects over the rows, as with the real library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLite.Net
{
    public class TableQuery<T> : IEnumerable<T> where T : class
    {
        readonly SQLiteConnection conexao;
        readonly List<LambdaExpression> filtros = new List<LambdaExpression>();
        readonly List<KeyValuePair<LambdaExpression, bool>> ordens = new List<KeyValuePair<LambdaExpression, bool>>();
        int? limite;

        internal TableQuery(SQLiteConnection conexao)
        {
            this.conexao = conexao;
        }

        TableQuery<T> Copia()
        {
            var q = new TableQuery<T>(conexao) { limite = limite };
            q.filtros.AddRange(filtros);
            q.ordens.AddRange(ordens);
            return q;
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            var q = Copia();
            q.filtros.Add(predicate);
            return q;
        }

        public TableQuery<T> OrderBy<TValue>(Expression<Func<T, TValue>> orderBy)
        {
            var q = Copia();
            q.ordens.Add(new KeyValuePair<LambdaExpression, bool>(orderBy, false));
            return q;
        }

        public TableQuery<T> OrderByDescending<TValue>(Expression<Func<T, TValue>> orderBy)
        {
            var q = Copia();
            q.ordens.Add(new KeyValuePair<LambdaExpression, bool>(orderBy, true));
            return q;
        }

        public TableQuery<T> Take(int n)
        {
            var q = Copia();
            q.limite = n;
            return q;
        }

        public T FirstOrDefault()
        {
            return Take(1).ToList().FirstOrDefault();
        }

        public int Count()
        {
            var args = new List<object>();
            var sql = "select count(*) from " + Mapeamento.Aspas(Mapeamento.De(typeof(T)).Tabela) + ClausulaWhere(args);
            return (int)conexao.Escalar(sql, args);
        }

        public IEnumerator<T> GetEnumerator()
        {
            var args = new List<object>();
            var sql = "select * from " + Mapeamento.Aspas(Mapeamento.De(typeof(T)).Tabela) + ClausulaWhere(args);
            if (ordens.Count > 0)
                sql += " order by " + string.Join(", ", ordens.Select(o => Mapeamento.Aspas(TradutorWhere.NomeColuna(o.Key.Body)) + (o.Value ? " desc" : "")));
            if (limite.HasValue)
                sql += " limit " + limite.Value;
            return conexao.Consultar<T>(sql, args).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        string ClausulaWhere(List<object> args)
        {
            if (filtros.Count == 0)
                return "";
            return " where " + string.Join(" and ", filtros.Select(f => new TradutorWhere(f.Parameters[0], args).Sql(f.Body)));
        }
    }

    /// <summary>
    /// Turns a Where predicate into SQL with "?" placeholders. Parts that do not read the row and call no
    /// method (captured locals, members of captured objects, constants, casts) are computed here and
    /// bound as parameters; "== null" becomes "is null"; List.Contains(x.Col) becomes "in (...)";
    /// string.IsNullOrEmpty(x.Col) becomes "(col is null or col = '')". Any other method call is sent to
    /// SQLite as a function of the same (lower-case) name, so e.g. ".ToString()" fails there with
    /// "no such function: tostring", as it did with the real library.
    /// </summary>
    internal class TradutorWhere
    {
        readonly ParameterExpression linha;
        readonly List<object> args;

        public TradutorWhere(ParameterExpression linha, List<object> args)
        {
            this.linha = linha;
            this.args = args;
        }

        public static string NomeColuna(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;
            if (e is MemberExpression m && m.Expression is ParameterExpression)
                return m.Member.Name;
            throw new NotSupportedException("Order by supports only a column: " + e);
        }

        public string Sql(Expression e)
        {
            if (!LeLinha(e) && !ChamaMetodo(e))
                return Parametro(Avaliar(e));

            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.And:
                    return Binario((BinaryExpression)e, "and");
                case ExpressionType.OrElse:
                case ExpressionType.Or:
                    return Binario((BinaryExpression)e, "or");
                case ExpressionType.LessThan:
                    return Binario((BinaryExpression)e, "<");
                case ExpressionType.LessThanOrEqual:
                    return Binario((BinaryExpression)e, "<=");
                case ExpressionType.GreaterThan:
                    return Binario((BinaryExpression)e, ">");
                case ExpressionType.GreaterThanOrEqual:
                    return Binario((BinaryExpression)e, ">=");
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    return Igualdade((BinaryExpression)e);
                case ExpressionType.Not:
                    return "not (" + Sql(((UnaryExpression)e).Operand) + ")";
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                    return Sql(((UnaryExpression)e).Operand);
                case ExpressionType.MemberAccess:
                    var m = (MemberExpression)e;
                    if (m.Expression == linha)
                        return Mapeamento.Aspas(m.Member.Name);
                    break;
                case ExpressionType.Call:
                    return Chamada((MethodCallExpression)e);
            }
            throw new NotSupportedException("Cannot compile: " + e);
        }

        string Binario(BinaryExpression b, string op)
        {
            return "(" + Sql(b.Left) + " " + op + " " + Sql(b.Right) + ")";
        }

        string Igualdade(BinaryExpression b)
        {
            Expression outro = null;
            if (ValorNulo(b.Right))
                outro = b.Left;
            else if (ValorNulo(b.Left))
                outro = b.Right;
            if (outro != null)
                return "(" + Sql(outro) + (b.NodeType == ExpressionType.Equal ? " is null)" : " is not null)");
            return Binario(b, b.NodeType == ExpressionType.Equal ? "=" : "<>");
        }

        string Chamada(MethodCallExpression c)
        {
            if (c.Method.DeclaringType == typeof(string) && c.Method.Name == nameof(string.IsNullOrEmpty) && c.Arguments.Count == 1)
            {
                if (!LeLinha(c.Arguments[0]))
                    return Parametro(string.IsNullOrEmpty((string)Avaliar(c.Arguments[0])));
                var col = Sql(c.Arguments[0]);
                return "(" + col + " is null or " + col + " = '')";
            }

            if (c.Method.Name == "Contains")
            {
                Expression lista = null, item = null;
                if (c.Object != null && c.Arguments.Count == 1 && c.Object.Type != typeof(string))
                {
                    lista = c.Object;
                    item = c.Arguments[0];
                }
                else if (c.Object == null && c.Method.DeclaringType == typeof(Enumerable) && c.Arguments.Count == 2)
                {
                    lista = c.Arguments[0];
                    item = c.Arguments[1];
                }
                if (lista != null && !LeLinha(lista))
                {
                    var valores = ((IEnumerable)Avaliar(lista) ?? new object[0]).Cast<object>().Select(Parametro);
                    return "(" + Sql(item) + " in (" + string.Join(", ", valores) + "))";
                }
            }

            var partes = new List<string>();
            if (c.Object != null)
                partes.Add(Sql(c.Object));
            partes.AddRange(c.Arguments.Select(Sql));
            return c.Method.Name.ToLowerInvariant() + "(" + string.Join(", ", partes) + ")";
        }

        string Parametro(object valor)
        {
            args.Add(valor);
            return "?";
        }

        bool ValorNulo(Expression e)
        {
            return !LeLinha(e) && !ChamaMetodo(e) && Avaliar(e) == null;
        }

        bool LeLinha(Expression e)
        {
            return new Procura(x => x == linha).Achou(e);
        }

        static bool ChamaMetodo(Expression e)
        {
            return new Procura(x => x.NodeType == ExpressionType.Call).Achou(e);
        }

        /// <summary>Value of a part that does not read the row.</summary>
        static object Avaliar(Expression e)
        {
            switch (e)
            {
                case ConstantExpression k:
                    return k.Value;
                case MemberExpression m:
                    var alvo = m.Expression == null ? null : Avaliar(m.Expression);
                    if (m.Member is FieldInfo f)
                        return f.GetValue(alvo);
                    if (m.Member is PropertyInfo p)
                        return p.GetValue(alvo, null);
                    break;
            }
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }

        class Procura : ExpressionVisitor
        {
            readonly Func<Expression, bool> teste;
            bool achou;

            public Procura(Func<Expression, bool> teste)
            {
                this.teste = teste;
            }

            public bool Achou(Expression e)
            {
                Visit(e);
                return achou;
            }

            public override Expression Visit(Expression node)
            {
                if (achou || node == null)
                    return node;
                if (teste(node))
                {
                    achou = true;
                    return node;
                }
                return base.Visit(node);
            }
        }
    }
}
