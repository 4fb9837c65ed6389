// Stand-in: turns the EF6 command trees that the back end's jobs produce into PostgreSQL for
// Npgsql (see PostgreSqlProviderServices). Every value goes into a parameter; other trees throw.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Npgsql;

namespace BackEnd.Stubs
{
    /// <summary>
    /// Each relational node becomes a sub-select aliased by its binding's variable name. A join
    /// selects every column of both sides as "variable_column", and a property path from a
    /// variable joins its names with "_", so Var(Filter1).Extent1.ServiceID is
    /// "Filter1"."Extent1_ServiceID".
    /// </summary>
    internal sealed class PostgreSqlGenerator
    {
        /// <summary>
        /// Only six primitive kinds get a parameter type here, so a constant or parameter of any
        /// other kind, such as Decimal, Double or Guid, makes DbTypeOf throw NotSupportedException,
        /// while the Npgsql EF6 provider maps those kinds as well.
        /// </summary>
        private static readonly Dictionary<PrimitiveTypeKind, DbType> DbTypes = new Dictionary<PrimitiveTypeKind, DbType>
        {
            { PrimitiveTypeKind.Int16, DbType.Int16 },
            { PrimitiveTypeKind.Int32, DbType.Int32 },
            { PrimitiveTypeKind.Int64, DbType.Int64 },
            { PrimitiveTypeKind.Boolean, DbType.Boolean },
            { PrimitiveTypeKind.String, DbType.String },
            // DbType.DateTime would be sent as timestamp with time zone, which refuses local times.
            { PrimitiveTypeKind.DateTime, DbType.DateTime2 }
        };

        /// <summary>
        /// Kinds outside this table and the switch in Sql, such as Plus, Minus or Like, reach the
        /// final throw in Sql, whereas the Npgsql EF6 provider translates arithmetic and LIKE.
        /// </summary>
        private static readonly Dictionary<DbExpressionKind, string> Operators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, "=" },
            { DbExpressionKind.NotEquals, "<>" },
            { DbExpressionKind.LessThan, "<" },
            { DbExpressionKind.LessThanOrEquals, "<=" },
            { DbExpressionKind.GreaterThan, ">" },
            { DbExpressionKind.GreaterThanOrEquals, ">=" },
            { DbExpressionKind.And, "AND" },
            { DbExpressionKind.Or, "OR" }
        };

        private readonly DbProviderManifest _manifest;
        private readonly NpgsqlCommand _command;
        // A Project over a Sort reads the Sort's input directly, under the Sort's variable name.
        private readonly Dictionary<string, string> _renamed = new Dictionary<string, string>();

        public PostgreSqlGenerator(DbProviderManifest manifest, NpgsqlCommand command)
        {
            _manifest = manifest;
            _command = command;
        }

        public static DbType DbTypeOf(TypeUsage type)
        {
            var primitive = type.EdmType as PrimitiveType;
            DbType dbType;
            if (primitive == null || !DbTypes.TryGetValue(primitive.PrimitiveTypeKind, out dbType))
            {
                throw new NotSupportedException("No parameter type for " + type.EdmType.Name);
            }

            return dbType;
        }

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return Sql(query.Query);
            }

            var insert = tree as DbInsertCommandTree;
            if (insert != null)
            {
                var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                return "INSERT INTO " + Table(insert.Target)
                    + (sets.Count == 0 ? " DEFAULT VALUES" :
                        " (" + string.Join(", ", sets.Select(s => Column(s.Property))) + ") VALUES ("
                        + string.Join(", ", sets.Select(s => Sql(s.Value))) + ")")
                    + Returning(insert.Returning);
            }

            var update = tree as DbUpdateCommandTree;
            if (update != null)
            {
                return "UPDATE " + Table(update.Target) + " SET "
                    + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => Column(s.Property) + " = " + Sql(s.Value)))
                    + " WHERE " + Sql(update.Predicate) + Returning(update.Returning);
            }

            var function = tree as DbFunctionCommandTree;
            if (function != null)
            {
                return "CALL " + Name(function.EdmFunction.Schema, function.EdmFunction.StoreFunctionNameAttribute ?? function.EdmFunction.Name)
                    + "(" + string.Join(", ", function.Parameters.Select(p => "@" + p.Key)) + ")";
            }

            // A DbDeleteCommandTree reaches this throw, so removing an entity and saving fails in
            // this stub, while the Npgsql EF6 provider writes a DELETE statement for it.
            throw new NotSupportedException(tree.CommandTreeKind + " command trees are not supported.");
        }

        private string Sql(DbExpression e)
        {
            string op;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return "SELECT * FROM " + TableName(e);

                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Sql(filter.Predicate);

                case DbExpressionKind.Sort:
                    var sort = (DbSortExpression)e;
                    return "SELECT * FROM " + From(sort.Input) + OrderBy(sort);

                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    return Sql(limit.Argument) + " LIMIT " + Sql(limit.Limit);

                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    var sorted = project.Input.Expression as DbSortExpression;
                    if (sorted == null)
                    {
                        return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                    }

                    _renamed[project.Input.VariableName] = sorted.Input.VariableName;
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(sorted.Input) + OrderBy(sorted);

                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                    var join = (DbJoinExpression)e;
                    return "SELECT " + string.Join(", ", JoinColumns(join.Left).Concat(JoinColumns(join.Right)))
                        + " FROM " + From(join.Left)
                        + (e.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN " : " LEFT OUTER JOIN ")
                        + From(join.Right) + " ON " + Sql(join.JoinCondition);

                case DbExpressionKind.Property:
                    return Reference(e, null);

                case DbExpressionKind.Constant:
                    var constant = (DbConstantExpression)e;
                    var parameter = new NpgsqlParameter("c" + _command.Parameters.Count, DbTypeOf(constant.ResultType));
                    parameter.Value = constant.Value;
                    _command.Parameters.Add(parameter);
                    return "@" + parameter.ParameterName;

                case DbExpressionKind.Null:
                    return "CAST(NULL AS " + _manifest.GetStoreType(e.ResultType).EdmType.Name + ")";

                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;

                case DbExpressionKind.Not:
                    return "(NOT " + Sql(((DbNotExpression)e).Argument) + ")";

                case DbExpressionKind.IsNull:
                    return "(" + Sql(((DbIsNullExpression)e).Argument) + " IS NULL)";

                case DbExpressionKind.Case:
                    var @case = (DbCaseExpression)e;
                    return "CASE" + string.Concat(@case.When.Select((when, i) => " WHEN " + Sql(when) + " THEN " + Sql(@case.Then[i])))
                        + " ELSE " + Sql(@case.Else) + " END";
            }

            if (Operators.TryGetValue(e.ExpressionKind, out op))
            {
                var binary = (DbBinaryExpression)e;
                return "(" + Sql(binary.Left) + " " + op + " " + Sql(binary.Right) + ")";
            }

            // Function calls, grouping, Skip and set operations such as Union also end here, while
            // the Npgsql EF6 provider translates them.
            throw new NotSupportedException(e.ExpressionKind + " expressions are not supported.");
        }

        private string From(DbExpressionBinding binding)
        {
            return "(" + Sql(binding.Expression) + ") AS " + Quote(binding.VariableName);
        }

        private string OrderBy(DbSortExpression sort)
        {
            return " ORDER BY " + string.Join(", ", sort.SortOrder.Select(c => Sql(c.Expression) + (c.Ascending ? " ASC" : " DESC")));
        }

        private static IEnumerable<string> JoinColumns(DbExpressionBinding binding)
        {
            return ColumnNames(binding.VariableType).Select(c =>
                Quote(binding.VariableName) + "." + Quote(c) + " AS " + Quote(binding.VariableName + "_" + c));
        }

        /// <summary>The flat column names of a row or entity type; nested rows are prefixed.</summary>
        private static IEnumerable<string> ColumnNames(TypeUsage type)
        {
            return ((StructuralType)type.EdmType).Members.OfType<EdmProperty>().SelectMany(p =>
                p.TypeUsage.EdmType is StructuralType ? ColumnNames(p.TypeUsage).Select(c => p.Name + "_" + c) : new[] { p.Name });
        }

        /// <summary>A select list: one column each scalar, named by its path in the row.</summary>
        private string Columns(DbExpression projection, string name = null)
        {
            var row = projection as DbNewInstanceExpression;
            if (row != null)
            {
                var properties = ((StructuralType)row.ResultType.EdmType).Members.OfType<EdmProperty>();
                return string.Join(", ", properties.Zip(row.Arguments, (p, a) => Columns(a, name == null ? p.Name : name + "_" + p.Name)));
            }

            if (projection.ResultType.EdmType is StructuralType)
            {
                return string.Join(", ", ColumnNames(projection.ResultType).Select(c =>
                    Reference(projection, c) + " AS " + Quote(name == null ? c : name + "_" + c)));
            }

            return Sql(projection) + " AS " + Quote(name);
        }

        /// <summary>A property path from a variable, or a column below a variable or path.</summary>
        private string Reference(DbExpression e, string column)
        {
            var names = new List<string>();
            if (column != null)
            {
                names.Add(column);
            }

            for (var property = e as DbPropertyExpression; property != null; property = e as DbPropertyExpression)
            {
                names.Insert(0, property.Property.Name);
                e = property.Instance;
            }

            var variable = e as DbVariableReferenceExpression;
            if (variable == null)
            {
                throw new NotSupportedException(e.ExpressionKind + " property paths are not supported.");
            }

            string alias;
            if (!_renamed.TryGetValue(variable.VariableName, out alias))
            {
                alias = variable.VariableName;
            }

            return Quote(alias) + "." + Quote(string.Join("_", names));
        }

        private static string TableName(DbExpression scan)
        {
            var set = (EntitySet)((DbScanExpression)scan).Target;
            return Name(set.Schema, set.Table ?? set.Name);
        }

        private static string Table(DbExpressionBinding target)
        {
            return TableName(target.Expression) + " AS " + Quote(target.VariableName);
        }

        private static string Column(DbExpression property)
        {
            return Quote(((DbPropertyExpression)property).Property.Name);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + Columns(returning);
        }

        private static string Name(string schema, string name)
        {
            return (schema == null ? "" : Quote(schema) + ".") + Quote(name);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
