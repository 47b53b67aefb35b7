/*
 * Shared SQLite plumbing for the data access classes: each helper builds a text command on the
 * caller's DatabaseTransaction, runs it, and on failure logs the error and SQL and rethrows as
 * InvalidOperationException. Query rows become model objects by reflection, matching column names
 * to property names without regard to case, while inserts and updates go the other way, rendering
 * an object's properties as literal SQL values in the column order of a TableStructure.
 * ExecuteFirstOrDefault builds on ExecuteList and GetLastInsertRowId on ExecuteScalar, and
 * GenerateTableSnapshot writes a semicolon-separated text dump of one table's schema and rows.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;
using CyraRel.Utils;
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CyraRel.DataAccess
{
    internal abstract class BaseDataAccess
    {
        /// <summary>
        /// One column definition paired with its value already rendered as a SQL literal (quoted
        /// text, number, 1/0 or NULL); ListColumnAndFormattedValues produces these and
        /// GetSqlInsertOrUpdateFromObject joins them into statement text.
        /// </summary>
        private class PairColumnAndFormattedValue
        {
            public TableColumnDefinition Column { get; set; }
            public string Value { get; set; }

            public PairColumnAndFormattedValue() { }

            public PairColumnAndFormattedValue(TableColumnDefinition column, string value)
            {
                Column = column;
                Value = value;
            }
        }

        /// <summary>
        /// Runs a statement with no result set and returns the affected-row count SQLite reports;
        /// any failure is logged and rethrown as InvalidOperationException wrapping the original
        /// exception.
        /// </summary>
        public int ExecuteNonQuery(DatabaseTransaction transaction, string sql)
        {
            int rowsAffected;
            using (var cmd = new SQLiteCommand())
            {
                cmd.Transaction = transaction.GetSqLiteTransaction();
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = sql;
                try
                {
                    rowsAffected = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {

                    // The message carries the SQL cut by TruncateText(2000), while the full SQL
                    // still goes to Log.WriteError as its last argument.
                    string errorMsg = string.Format("Erro ao executar comando no SqLite -- ERRO: {0} -- SQL: {1} ...", ex.Message, sql.TruncateText(2000));
                    Log.WriteError(errorMsg, ex, MethodBase.GetCurrentMethod(), sql);
                    throw new InvalidOperationException(errorMsg, ex);
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Reads every row of the query and maps each to a new T through CreateInstanceUsingReader;
        /// no rows gives an empty list, not null. Binding errors thrown inside the loop are caught
        /// here as well, so they arrive wrapped twice: the binding InvalidOperationException inside
        /// this method's own.
        /// </summary>
        protected List<T> ExecuteList<T>(DatabaseTransaction transaction, string sql)
        {
            List<T> listRet = new List<T>();
            T item;
            using (var cmd = new SQLiteCommand())
            {
                cmd.Transaction = transaction.GetSqLiteTransaction();
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = sql;
                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            item = CreateInstanceUsingReader<T>(reader, sql);
                            listRet.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Erro ao executar comando no SqLite -- ERRO: {0} -- SQL: {1} ...", ex.Message, sql.TruncateText(2000));
                    Log.WriteError(errorMsg, ex, MethodBase.GetCurrentMethod(), sql);
                    throw new InvalidOperationException(errorMsg, ex);
                }
            }

            return listRet;
        }

        protected string GenerateTableSnapshot(DatabaseTransaction transaction, string tableName)
        {
            StringBuilder sb = new StringBuilder();

            List<string> columnNames = new List<string>();

            List<string> columnInfoLines = new List<string>();

            // Columns whose declared type is text, compared without regard to case; their values
            // are wrapped in double quotes in the dump so text can be told apart from numbers.
            var columnsWhichShouldShowQuotes = new List<string>();

            sb.AppendFormat("{0}\r\n", new string('-', 100));
            sb.AppendFormat("Table {0}\r\n", tableName);
            sb.AppendFormat("{0}\r\n", new string('-', 100));
            using (var cmd = new SQLiteCommand())
            {
                cmd.Transaction = transaction.GetSqLiteTransaction();
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = string.Format("PRAGMA table_info('{0}');", (tableName ?? string.Empty).Replace("'", "''"));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columnNames.Add(reader["name"].ToString());
                        // Copies the first six table_info columns in order, which the header
                        // written below labels CID;NAME;TYPE;NOT NULL;DEFAULT;PK.
                        columnInfoLines.Add(string.Format("{0};{1};{2};{3};{4};{5}", reader[0].ToString(),
                                                                                     reader[1].ToString(),
                                                                                     reader[2].ToString(),
                                                                                     reader[3].ToString(),
                                                                                     reader[4].ToString(),
                                                                                     reader[5].ToString()
                                                                ));

                        if (string.Equals(reader["type"].ToString(), "text", StringComparison.CurrentCultureIgnoreCase))
                            columnsWhichShouldShowQuotes.Add(reader["name"].ToString());
                    }
                }
            }

            sb.Append("CID;NAME;TYPE;NOT NULL;DEFAULT;PK\r\n");
            foreach (var item in columnInfoLines)
            {
                sb.AppendFormat("{0}\r\n", item);
            }

            sb.Append(new string('-', 100));
            sb.Append("\r\n");

            for (int i = 0; i < columnNames.Count; i++)
            {
                var itemToAppend = columnNames[i];
                if (i > 0)
                    sb.Append(";");

                sb.AppendFormat("{0}", itemToAppend);
            }
            sb.Append("\r\n");
            sb.Append(new string('-', 100));
            sb.Append("\r\n");


            string sql = string.Format("SELECT * FROM \"{0}\"", (tableName ?? string.Empty).Replace("\"", "\"\""));
            using (var cmd = new SQLiteCommand())
            {
                cmd.Transaction = transaction.GetSqLiteTransaction();
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = sql;
                try
                {
                    int counter = 0;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            counter++;
                            for (int i = 0; i < columnNames.Count; i++)
                            {
                                var itemToAppend = columnNames[i];
                                if (i > 0)
                                    sb.Append(";");

                                // Per cell: NULL for DBNull, a fixed placeholder instead of the
                                // Password column of the table named exactly Users, double quotes
                                // for text columns, and plain ToString otherwise. A text value abc
                                // followed by a null column prints as "abc";NULL.
                                if (reader[itemToAppend] == DBNull.Value)
                                    sb.Append("NULL");
                                else if (tableName == "Users" && itemToAppend == "Password")
                                    sb.Append("\"[senha]\"");
                                else if (columnsWhichShouldShowQuotes.Contains(itemToAppend))
                                    sb.AppendFormat("\"{0}\"", reader[itemToAppend].ToString());
                                else
                                    sb.AppendFormat("{0}", reader[itemToAppend].ToString());
                            }

                            sb.Append("\r\n");
                        }
                    }

                    // Formatted with #,##0 under the current culture, so 1234 rows print as 1,234
                    // registros under en-US.
                    sb.AppendFormat("{0} registros\r\n", counter.ToString("#,##0"));


                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Erro ao executar comando no GenerateTableSnapshot -- ERRO: {0} -- SQL: {1} ...", ex.Message, sql.TruncateText(2000));
                    Log.WriteError(errorMsg, ex, MethodBase.GetCurrentMethod(), sql);
                    throw new InvalidOperationException(errorMsg, ex);
                }
            }

            string ret = sb.ToString();
            return ret;
        }

        /// <summary>
        /// Runs the whole query through ExecuteList and keeps the first row, or default(T) (null
        /// for a class) when none came back; every row is still read and mapped, so callers narrow
        /// the SQL themselves, as with a WHERE on ID.
        /// </summary>
        protected T ExecuteFirstOrDefault<T>(DatabaseTransaction transaction, string sql)
        {
            List<T> lst = ExecuteList<T>(transaction, sql);
            return lst.FirstOrDefault();
        }

        /// <summary>
        /// Returns the first column of the first row as the provider gives it, or null when the
        /// query yields no rows; errors are logged and wrapped as in ExecuteNonQuery.
        /// </summary>
        protected object ExecuteScalar(DatabaseTransaction transaction, string sql)
        {
            object ret;
            using (var cmd = new SQLiteCommand())
            {
                cmd.Transaction = transaction.GetSqLiteTransaction();
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = sql;

                try
                {
                    ret = cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Format("Erro ao executar comando no SqLite -- ERRO: {0} -- SQL: {1} ...", ex.Message, sql.TruncateText(2000));
                    Log.WriteError(errorMsg, ex, MethodBase.GetCurrentMethod(), sql);
                    throw new InvalidOperationException(errorMsg, ex);
                }
            }

            return ret;
        }

        /// <summary>
        /// Creates T through its parameterless constructor and fills each public property that has
        /// a same-named result column, ignoring case; properties without a column, or whose column
        /// holds DBNull, keep their defaults. The conversion is chosen by the declared property
        /// type, nullable or not, enums are built from an int, and any other type is given the
        /// value's string form.
        /// </summary>
        private T CreateInstanceUsingReader<T>(SQLiteDataReader reader, string commandText)
        {
            T ret = Activator.CreateInstance<T>();
            foreach (PropertyInfo propertyDesc in ret.GetType().GetProperties())
            {
                bool columnFound = false;
                // Scans the result columns for each property, the same test ReaderHasField makes,
                // so reader[propertyDesc.Name] below is used only for columns the query returned.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (string.Equals(reader.GetName(i), propertyDesc.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        columnFound = true;
                        break;
                    }
                }

                if (!columnFound)
                    continue;

                try
                {
                    if (!Equals(reader[propertyDesc.Name], DBNull.Value))
                    {
                        if (propertyDesc.PropertyType == typeof(string))
                        {
                            propertyDesc.SetValue(ret, reader[propertyDesc.Name].ToString(), null);
                        }
                        else if (propertyDesc.PropertyType == typeof(int) || propertyDesc.PropertyType == typeof(int?))
                        {
                            // A stored value outside int range, such as 3000000000, makes
                            // Convert.ToInt32 throw OverflowException, which the catch below wraps
                            // with the property name.
                            propertyDesc.SetValue(ret, Convert.ToInt32(reader[propertyDesc.Name]), null);
                        }
                        else if (propertyDesc.PropertyType == typeof(long) || propertyDesc.PropertyType == typeof(long?))
                        {
                            propertyDesc.SetValue(ret, Convert.ToInt64(reader[propertyDesc.Name]), null);
                        }
                        else if (propertyDesc.PropertyType == typeof(double) || propertyDesc.PropertyType == typeof(double?))
                        {
                            propertyDesc.SetValue(ret, Convert.ToDouble(reader[propertyDesc.Name]), null);
                        }
                        else if (propertyDesc.PropertyType == typeof(decimal) || propertyDesc.PropertyType == typeof(decimal?))
                        {
                            propertyDesc.SetValue(ret, Convert.ToDecimal(reader[propertyDesc.Name]), null);
                        }
                        else if (propertyDesc.PropertyType == typeof(DateTime) || propertyDesc.PropertyType == typeof(DateTime?))
                        {
                            propertyDesc.SetValue(ret, Convert.ToDateTime(reader[propertyDesc.Name]), null);
                        }
                        else if (propertyDesc.PropertyType == typeof(bool) || propertyDesc.PropertyType == typeof(bool?))
                        {
                            // ListColumnAndFormattedValues writes booleans as 1 and 0;
                            // Convert.ToBoolean reads any non-zero number as true.
                            propertyDesc.SetValue(ret, Convert.ToBoolean(reader[propertyDesc.Name]), null);
                        }
                        else if (propertyDesc.PropertyType == typeof(float) || propertyDesc.PropertyType == typeof(float?))
                        {
                            propertyDesc.SetValue(ret, Convert.ToSingle(reader[propertyDesc.Name]), null);
                        }
                        else if ((Nullable.GetUnderlyingType(propertyDesc.PropertyType) ?? propertyDesc.PropertyType).IsEnum)
                        {
                            // A nullable enum is built on its underlying enum type, and the stored
                            // value is read as an int, matching the int that
                            // ListColumnAndFormattedValues writes.
                            propertyDesc.SetValue(ret, Enum.ToObject(Nullable.GetUnderlyingType(propertyDesc.PropertyType) ?? propertyDesc.PropertyType, Convert.ToInt32(reader[propertyDesc.Name])), null);
                        }
                        else
                        {
                            propertyDesc.SetValue(ret, reader[propertyDesc.Name].ToString(), null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any conversion or SetValue failure is rethrown with the target type,
                    // property name and full SQL so the offending column can be found.
                    throw new InvalidOperationException(string.Format("Erro no bind do objeto: {0} ao preencher o valor da propriedade: {1} na execução do comando: {2} -- {3}", ret.GetType().FullName, propertyDesc.Name, commandText, ex.Message), ex);
                }
            }

            return ret;
        }

        /// <summary>
        /// Case-insensitive test whether the current result set has a column of the given name.
        /// </summary>
        private bool ReaderHasField(SQLiteDataReader reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), columnName, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Turns an object into one INSERT, INSERT OR REPLACE or UPDATE statement with inlined
        /// literal values in tableStructure's column order. For inserts, a primary key whose value
        /// renders as NULL or 0 is left out of both lists so SQLite assigns the key: ID 0 and Name
        /// "a" give INSERT INTO T (Name) VALUES ('a');. For updates the key moves to the WHERE
        /// clause, and a table with no key column throws.
        /// </summary>
        protected string GetSqlInsertOrUpdateFromObject(TableStructure tableStructure, object item, SqlOperationType sqlOperationType)
        {
            StringBuilder sb = new StringBuilder();

            List<PairColumnAndFormattedValue> listColumnAndValues = ListColumnAndFormattedValues(tableStructure, item);

            int itemsAppendedCount = 0;

            string primaryKeyWhereClause = null;

            if (sqlOperationType == SqlOperationType.Insert || sqlOperationType == SqlOperationType.InsertOrReplace)
            {
                if (sqlOperationType == SqlOperationType.Insert)
                    sb.AppendFormat("INSERT INTO {0} (", tableStructure.Name);
                else
                    sb.AppendFormat("INSERT OR REPLACE INTO {0} (", tableStructure.Name);

                itemsAppendedCount = 0;
                foreach (var pair in listColumnAndValues)
                {
                    // The VALUES loop below applies the same skip test, which keeps column names
                    // and values aligned one to one.
                    if (pair.Column.IsPrimaryKey && (string.Equals(pair.Value, "null", StringComparison.CurrentCultureIgnoreCase)
                                                     || string.Equals(pair.Value, "0", StringComparison.CurrentCultureIgnoreCase))) //Tenta identificar se é um autoincrement e não adiciona o campo PrimaryKey se for
                    {
                        continue;
                    }

                    itemsAppendedCount++;

                    if (itemsAppendedCount > 1)
                        sb.Append(", ");
                    sb.Append(pair.Column.Name);
                }


                sb.Append(") VALUES (");
                itemsAppendedCount = 0;
                foreach (var pair in listColumnAndValues)
                {
                    if (pair.Column.IsPrimaryKey && (string.Equals(pair.Value, "null", StringComparison.CurrentCultureIgnoreCase)
                                                     || string.Equals(pair.Value, "0", StringComparison.CurrentCultureIgnoreCase))) //Tenta identificar se é um autoincrement e não adiciona o campo PrimaryKey se for
                    {
                        continue;
                    }

                    itemsAppendedCount++;

                    if (itemsAppendedCount > 1)
                        sb.Append(", ");
                    sb.Append(pair.Value);
                }

                sb.Append(");");



            }
            else if (sqlOperationType == SqlOperationType.Update)
            {
                sb.AppendFormat("UPDATE {0} SET ", tableStructure.Name);

                itemsAppendedCount = 0;
                foreach (var pair in listColumnAndValues)
                {
                    if (pair.Column.IsPrimaryKey)
                    {
                        // Pair values are already literals, so a key of 5 gives WHERE ID = 5 and a
                        // text key arrives quoted.
                        primaryKeyWhereClause = string.Format(" WHERE {0} = {1}", pair.Column.Name, pair.Value);
                        continue; //Campo PrimaryKey não entra no SET. Vai para a frase WHERE
                    }

                    itemsAppendedCount++;

                    if (itemsAppendedCount > 1)
                        sb.Append(", ");

                    sb.AppendFormat("{0} = {1}", pair.Column.Name, pair.Value);
                }

                // Checked after the SET list is built; without a key column the UPDATE would have
                // no WHERE and touch every row.
                if (string.IsNullOrEmpty(primaryKeyWhereClause))
                    throw new InvalidOperationException(string.Format("PrimaryKey da tabela {0} não identificada", tableStructure.Name));

                sb.Append(primaryKeyWhereClause);
            }
            else
            {
                throw new InvalidOperationException("Invalid SqlOperationType");
            }

            string ret = sb.ToString();
            return ret;
        }

        /// <summary>
        /// Reads SQLite's last_insert_rowid() on the same transaction, which yields the rowid of
        /// the latest successful insert on that connection, or 0 if there has been none.
        /// Convert.ToInt32 narrows it, so a rowid above int.MaxValue throws OverflowException.
        /// </summary>
        protected int GetLastInsertRowId(DatabaseTransaction transaction)
        {
            object value = ExecuteScalar(transaction, "SELECT last_insert_rowid()");
            if (value == null)
                throw new InvalidOperationException("Query para obter o Identity do último registro inserido (\"SELECT last_insert_rowid()\") retornou null");

            return Convert.ToInt32(value);
        }

        /// <summary>
        /// For each column of tableStructure in order, renders the same-named property (exact,
        /// case-sensitive GetProperty lookup) as a SQL literal; a missing property or null value
        /// gives NULL. Strings have single quotes doubled and are wrapped in quotes, dates become
        /// 'yyyy-MM-dd HH:mm:ss.fff', bools 1 or 0, decimal, float and double use en-US so 2.5
        /// never becomes 2,5, and enums their int value; any other type throws.
        /// </summary>
        private List<PairColumnAndFormattedValue> ListColumnAndFormattedValues(TableStructure tableStructure, object item)
        {
            var dataType = item.GetType();
            Type propertyType;
            PropertyInfo propertyInfo;
            object value;
            string valueFormatted;

            List<PairColumnAndFormattedValue> listRet = new List<PairColumnAndFormattedValue>();
            foreach (TableColumnDefinition column in tableStructure.ColumnDefitions)
            {
                propertyInfo = dataType.GetProperty(column.Name);
                if (propertyInfo != null)
                    value = propertyInfo.GetValue(item, null);
                else
                    value = null;

                if (value != null)
                {
                    // Boxing a nullable property value yields its underlying type, so an int?
                    // holding 3 is matched here as int.
                    propertyType = value.GetType();

                    #region Formatação de valores
                    if (propertyType == typeof(string))
                    {
                        valueFormatted = value.ToString();
                        if (valueFormatted.IndexOf("'") > -1)
                            valueFormatted = valueFormatted.Replace("'", "''");

                        valueFormatted = string.Format("'{0}'", valueFormatted);
                    }
                    else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
                    {
                        // Milliseconds are kept, so a time of 14:05:09.12 is written as
                        // 14:05:09.120.
                        valueFormatted = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        valueFormatted = string.Format("'{0}'", valueFormatted);
                    }
                    else if (propertyType == typeof(Boolean) || propertyType == typeof(Boolean?))
                        valueFormatted = Convert.ToBoolean(value) ? "1" : "0";
                    else if (propertyType == typeof(int) || propertyType == typeof(int?))
                        valueFormatted = Convert.ToInt32(value).ToString();
                    else if (propertyType == typeof(long) || propertyType == typeof(long?))
                        valueFormatted = Convert.ToInt64(value).ToString();
                    else if (propertyType == typeof(decimal) || propertyType == typeof(decimal?))
                        valueFormatted = Convert.ToDecimal(value).ToString(CultureInfo.GetCultureInfo("en-US"));
                    else if (propertyType == typeof(float) || propertyType == typeof(float?))
                        valueFormatted = Convert.ToDouble(value).ToString(CultureInfo.GetCultureInfo("en-US"));
                    else if (propertyType == typeof(double) || propertyType == typeof(double?))
                        valueFormatted = Convert.ToDouble(value).ToString(CultureInfo.GetCultureInfo("en-US"));
                    else if (propertyType.IsEnum)
                        valueFormatted = ((int)value).ToString();
                    else
                        throw new InvalidOperationException(string.Format("Erro ao montar o INSERT da tabela: \"{0}\", a propriedade: \"{1}\" é do tipo: \"{2}\" e o método GetInsertSql não está preparado para receber esse tipo"
                                                                            , tableStructure.Name, propertyInfo.Name, propertyType.ToString()));
                    #endregion
                }
                else
                {
                    // Null values and columns with no matching property both write NULL; on insert
                    // a key column rendered this way is dropped, and on update a property missing
                    // from the object sets its column to NULL.
                    valueFormatted = "NULL";
                }

                listRet.Add(new PairColumnAndFormattedValue(column, valueFormatted));
            }

            return listRet;
        }
    }
}
