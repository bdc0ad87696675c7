// Stand-in for the EF6 PostgreSQL provider's SQL generator: the query and insert trees that EF hands
// over for this library and its migration history, written as PostgreSQL text.
using System;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;

namespace Npgsql.EF6
{
    internal class SqlGenerator
    {
        /// <summary>
        /// Constants go into this command as parameters; with no command they are written as literals.
        /// </summary>
        private readonly NpgsqlCommand _command;

        public SqlGenerator(NpgsqlCommand command)
        {
            _command = command;
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public string Generate(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
                return Query(query.Query);
            var insert = (DbInsertCommandTree)tree;
            var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
            var sql = $"INSERT INTO {Table(insert.Target.Expression)} AS {Quote(insert.Target.VariableName)} ("
                + string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)))
                + ") VALUES (" + string.Join(", ", clauses.Select(c => Sql(c.Value))) + ")";
            return insert.Returning == null ? sql : sql + " RETURNING " + Columns(insert.Returning);
        }

        private string Query(DbExpression e)
        {
            return e is DbScanExpression ? "SELECT * FROM " + Sql(e) : Sql(e);
        }

        private string Table(DbExpression e)
        {
            return e is DbScanExpression ? Sql(e) : "(" + Sql(e) + ")";
        }

        private string From(DbExpressionBinding input)
        {
            return Table(input.Expression) + " AS " + Quote(input.VariableName);
        }

        private string Columns(DbExpression row)
        {
            var properties = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", ((DbNewInstanceExpression)row).Arguments.Select((a, i) => Sql(a) + " AS " + Quote(properties[i].Name)));
        }

        private string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    return Quote(scan.Target.Schema) + "." + Quote(scan.Target.Table ?? scan.Target.Name);
                case DbFilterExpression filter:
                    return $"SELECT * FROM {From(filter.Input)} WHERE {Sql(filter.Predicate)}";
                case DbProjectExpression project:
                    return $"SELECT {Columns(project.Projection)} FROM {From(project.Input)}";
                case DbSortExpression sort:
                    return $"SELECT * FROM {From(sort.Input)} ORDER BY " + string.Join(", ", sort.SortOrder.Select(k => Sql(k.Expression) + (k.Ascending ? "" : " DESC")));
                case DbLimitExpression limit:
                    // A limit over a sort becomes one ORDER BY ... LIMIT.
                    return (limit.Argument is DbSortExpression ? Sql(limit.Argument) : $"SELECT * FROM {Table(limit.Argument)} AS \"Limit\"") + " LIMIT " + Sql(limit.Limit);
                case DbGroupByExpression group:
                    var names = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    // Every aggregate is written as COUNT of its first argument and no GROUP BY
                    // clause is emitted, so this stub only counts whole inputs, unlike Npgsql's
                    // generator, which writes the aggregate function named in the tree and groups
                    // by its keys.
                    return "SELECT " + string.Join(", ", group.Aggregates.Select((a, i) => $"CAST(COUNT({Sql(a.Arguments[0])}) AS {StoreType(a.ResultType)}) AS {Quote(names[i].Name)}"))
                        + $" FROM {Table(group.Input.Expression)} AS {Quote(group.Input.VariableName)}";
                case DbNewInstanceExpression row:
                    // A one-element collection: EF's single-row table.
                    return "SELECT " + Sql(row.Arguments[0]) + " AS \"X\"";
                case DbPropertyExpression property:
                    return Sql(property.Instance) + "." + Quote(property.Property.Name);
                case DbVariableReferenceExpression variable:
                    return Quote(variable.VariableName);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    return Constant(constant.Value);
                case DbNullExpression _:
                    return "NULL";
                case DbCastExpression cast:
                    return $"CAST({Sql(cast.Argument)} AS {StoreType(cast.ResultType)})";
                case DbNotExpression not:
                    return $"(NOT {Sql(not.Argument)})";
                case DbIsNullExpression isNull:
                    return $"({Sql(isNull.Argument)} IS NULL)";
                case DbIsEmptyExpression isEmpty:
                    return $"(NOT EXISTS ({Query(isEmpty.Argument)}))";
                case DbCaseExpression c:
                    return "CASE" + string.Concat(c.When.Select((w, i) => $" WHEN {Sql(w)} THEN {Sql(c.Then[i])}")) + $" ELSE {Sql(c.Else)} END";
                case DbBinaryExpression binary:
                    // Only equality, greater-than, AND and OR are written; any other binary
                    // operator, such as less-than or not-equal, reaches the throw below, where
                    // Npgsql's generator writes SQL for it.
                    var op = e.ExpressionKind == DbExpressionKind.Equals ? "=" : e.ExpressionKind == DbExpressionKind.GreaterThan ? ">"
                        : e.ExpressionKind == DbExpressionKind.And ? "AND" : e.ExpressionKind == DbExpressionKind.Or ? "OR" : null;
                    if (op != null)
                        return $"({Sql(binary.Left)} {op} {Sql(binary.Right)})";
                    break;
            }
            // Expressions not listed above, such as joins, function calls or LIKE, throw in this
            // stub; Npgsql's generator translates them.
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        public static string StoreType(TypeUsage type)
        {
            return NpgsqlServices.Manifest.GetStoreType(type).EdmType.Name;
        }

        private string Constant(object value)
        {
            if (_command != null)
            {
                var name = "c" + _command.Parameters.Count;
                _command.Parameters.AddWithValue(name, value);
                return "@" + name;
            }
            if (value is byte[] bytes)
                return "'\\x" + Convert.ToHexString(bytes) + "'";
            if (value is string || value is Guid)
                return "'" + value.ToString().Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
