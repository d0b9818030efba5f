/*
 * SQLite access for the site: CreateIfMissing builds the database from its schema script, and
 * every query or write goes through Run, which binds args as numbered parameters after ToDb
 * converts them. Select turns the rows from SelectRows into models with FromDb, matching column
 * names to property names, while Insert and Update read the table's columns through Columns and
 * build their SQL from the model's matching properties. Without a transaction each call opens and
 * disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using Mono.Data.Sqlite;

namespace ca.PriveRen.BraleRix.DataAccess
{
    /// <summary>
    /// The site's SQLite database. Rows map to models by column name = property name; values are
    /// always passed as parameters @p0, @p1, … in the order given.
    /// </summary>
    public static class Database
    {
        private static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["BraleRix"].ConnectionString; }
        }

        /// <summary>Creates the database file from App_Data/Schema.sql when it is missing.</summary>
        public static void CreateIfMissing()
        {
            string dataDirectory = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            // A |DataDirectory| token in the connection string expands to this value, so it is set
            // before any connection opens.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            // Only BraleRix.sqlite is checked, so the connection string must name that file;
            // opening the connection creates it and the whole script runs as one command, so a
            // script that fails after that leaves a file that later calls skip.
            if (!File.Exists(Path.Combine(dataDirectory, "BraleRix.sqlite")))
            {
                Execute(File.ReadAllText(Path.Combine(dataDirectory, "Schema.sql")));
            }
        }

        private static T Run<T>(SqliteTransaction transaction, string sql, object[] args, Func<SqliteCommand, T> action)
        {
            SqliteConnection connection = transaction != null ? transaction.Connection : new SqliteConnection(ConnectionString);
            try
            {
                if (transaction == null)
                {
                    connection.Open();
                }
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = sql;
                    for (int i = 0; i < args.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
                    }
                    return action(command);
                }
            }
            finally
            {
                if (transaction == null)
                {
                    connection.Dispose();
                }
            }
        }

        private static object ToDb(object value)
        {
            // A DateTime is stored as text to the second, so milliseconds and Kind are lost on the
            // way back; true and false are stored as 1 and 0.
            if (value == null) return DBNull.Value;
            if (value is Guid) return value.ToString();
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1 : 0;
            return value;
        }

        private static object FromDb(object value, Type type)
        {
            // The type is unwrapped before the null check, so a NULL column gives the underlying
            // default, such as 0 for an int? property, not null. SQLite integers arrive as Int64
            // and ChangeType narrows them, throwing OverflowException outside the target's range.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(Guid)) return new Guid(value.ToString());
            if (type == typeof(DateTime)) return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return Convert.ToInt64(value) != 0;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Runs a statement and gives the number of rows it changed.</summary>
        public static int Execute(string sql, params object[] args)
        {
            return Run(null, sql, args, c => c.ExecuteNonQuery());
        }

        public static object Scalar(string sql, params object[] args)
        {
            return Run(null, sql, args, c => c.ExecuteScalar());
        }

        /// <summary>The rows of a query as column name and value pairs, in column order.</summary>
        public static List<List<KeyValuePair<string, object>>> SelectRows(string sql, params object[] args)
        {
            return Run(null, sql, args, c =>
            {
                var rows = new List<List<KeyValuePair<string, object>>>();
                using (SqliteDataReader reader = c.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(Enumerable.Range(0, reader.FieldCount)
                            .Select(i => new KeyValuePair<string, object>(reader.GetName(i), reader.GetValue(i))).ToList());
                    }
                }
                return rows;
            });
        }

        public static List<T> Select<T>(string sql, params object[] args) where T : new()
        {
            var list = new List<T>();
            foreach (var row in SelectRows(sql, args))
            {
                var item = new T();
                // Matching is by exact, case-sensitive name: columns with no writable property are
                // skipped, properties with no column keep their defaults, and of two same-named
                // columns the later wins.
                foreach (var column in row)
                {
                    var property = typeof(T).GetProperty(column.Key);
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(item, FromDb(column.Value, property.PropertyType), null);
                    }
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>The model's properties that are columns of the table.</summary>
        private static List<System.Reflection.PropertyInfo> Columns(string table, object model)
        {
            // table_info gives one row per column with its name second, hence r[1]; the table name
            // goes into the SQL text as given, and this lookup opens its own connection even when
            // a transaction was passed.
            var names = SelectRows("PRAGMA table_info(" + table + ")").Select(r => (string)r[1].Value).ToList();
            return model.GetType().GetProperties().Where(p => names.Contains(p.Name)).ToList();
        }

        /// <summary>Inserts the model (an int Id of 0 is left to the database) and gives the new row id.</summary>
        public static int Insert(string table, object model, SqliteTransaction transaction = null)
        {
            // 0.Equals is true only for a boxed int 0, so a Guid Id is always sent and must be set
            // beforehand. With table columns Id and Name and a model whose Id is 0, the SQL is
            // insert into T (Name) values (@p0); select last_insert_rowid();
            var columns = Columns(table, model).Where(p => !(p.Name == "Id" && 0.Equals(p.GetValue(model, null)))).ToList();
            string sql = string.Format("insert into {0} ({1}) values ({2}); select last_insert_rowid();", table,
                string.Join(", ", columns.Select(p => p.Name)), string.Join(", ", columns.Select((p, i) => "@p" + i)));
            return Convert.ToInt32(Run(transaction, sql, columns.Select(p => p.GetValue(model, null)).ToArray(), c => c.ExecuteScalar()));
        }

        /// <summary>Updates the table's row whose Id is the model's and gives the number of rows changed.</summary>
        public static int Update(string table, object model, SqliteTransaction transaction = null)
        {
            var columns = Columns(table, model).Where(p => p.Name != "Id").ToList();
            // Id is bound last, at index columns.Count: with columns Name and Email the SQL is
            // update T set Name = @p0, Email = @p1 where Id = @p2. A model without an Id property
            // throws, and no matching row gives 0.
            string sql = string.Format("update {0} set {1} where Id = @p{2}", table,
                string.Join(", ", columns.Select((p, i) => p.Name + " = @p" + i)), columns.Count);
            var args = columns.Select(p => p.GetValue(model, null)).Concat(new[] { model.GetType().GetProperty("Id").GetValue(model, null) });
            return Run(transaction, sql, args.ToArray(), c => c.ExecuteNonQuery());
        }
    }
}
