/*
 * Keeps a local SQLite database in line with table definitions fetched from the ERP layer, and
 * writes sync payloads into it. CheckDatabaseStructure creates missing tables and reconciles the
 * columns of existing ones. In place it only adds columns; dropping or retyping a column rebuilds
 * the table through a timestamped temporary copy. SaveSyncData walks the List properties of a
 * SyncData object by reflection and matches each to a table by property name. It deletes rows
 * whose first column is absent from the incoming ids, then writes the items in batches. Every
 * statement runs on the one transaction given at construction, so the caller commits or rolls back
 * the whole run.
 */
using RalsaZo.Models.Sync;
using CyraRel.Models;
using CyraRel.Service;
using CyraRel.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace CyraRel.DataAccess
{
    /// <summary>
    /// Every method runs its SQL on the same DatabaseTransaction. Structural changes and data
    /// writes stay uncommitted until the owner of that transaction commits.
    /// </summary>
    class Database : BaseDataAccess
    {
        #region "Constructor"

        public Database(DatabaseTransaction transaction) { this.transaction = transaction; }

        #endregion "Constructor"

        #region "Fields"

        /// <summary>
        /// Maximum number of per-item statements joined into one ExecuteNonQuery call by
        /// SyncDataInsertItems. For example, 2,500 items are sent as batches of 1,000, 1,000 and
        /// 500.
        /// </summary>
        private const int QUERY_BUFFER = 1000;

        /// <summary>
        /// Shared by every query here. ListTableNames and GetTableStructure attach its underlying
        /// SQLite transaction directly to their own commands.
        /// </summary>
        private DatabaseTransaction transaction;

        #endregion "Fields"

        #region "Methods"

        /// <summary>
        /// Drops every user table listed by ListTableNames in one multi-statement batch, with one
        /// DROP TABLE line per table. Nothing is sent when the list is empty.
        /// </summary>
        private void ClearDatabase()
        {
            StringBuilder sbQuery = new StringBuilder();
            string sql;
            int tableCount = 0;

            List<string> tables = ListTableNames();
            foreach (string table in tables)
            {
                tableCount++;
                sql = $"DROP TABLE {table};";
                sbQuery.AppendFormat("{0}\r\n", sql);
            }

            sql = sbQuery.ToString();

            if (tableCount > 0)
                ExecuteNonQuery(transaction, sql);
        }

        /// <summary>
        /// Blocks on the async call to get the expected table list. Each entry is then either
        /// created or has its columns reconciled. Tables present in the file but absent from the
        /// list are left untouched.
        /// </summary>
        public void CheckDatabaseStructure()
        {
            var tableStructureList = ErpFactory.CreatePdvTableStructureBusiness().ListTableStructureAsync(ErpFactory.CreateRequestInfo()).GetAwaiter().GetResult();

            foreach (var tableStructure in tableStructureList)
            {
                if (!CheckTableExists(tableStructure.Name))
                    CreateTable(tableStructure);
                else
                    CheckTableStructure(tableStructure);
            }
        }

        private bool CheckTableExists(string tableName)
        {
            // Single quotes in the name are doubled so the name stays inside the SQL string
            // literal. A returned row means the table exists; no row yields null.
            string sql = $"SELECT name FROM sqlite_master WHERE type='table' AND name='{tableName?.Replace("'", "''")}';";
            object value = ExecuteScalar(transaction, sql);

            return value != null;
        }

        /// <summary>
        /// Builds CREATE TABLE name ([col1] type1, [col2] type2) from the definitions in list
        /// order, using each column's FullType text. For columns ID and Name, the text reads CREATE
        /// TABLE T ([ID] &lt;FullType of ID&gt;, [Name] &lt;FullType of Name&gt;). Any failure is
        /// rethrown as InvalidOperationException with the table name and the original message,
        /// without the inner exception.
        /// </summary>
        public int CreateTable(TableStructure tableStructure)
        {
            try
            {
                StringBuilder sbQuery = new StringBuilder();
                sbQuery.AppendFormat("CREATE TABLE {0} (", tableStructure.Name);
                for (int i = 0; i < tableStructure.ColumnDefitions.Count; i++)
                    sbQuery.AppendFormat("{0}[{1}] {2}", (i > 0 ? ", " : ""), tableStructure.ColumnDefitions[i].Name, tableStructure.ColumnDefitions[i].FullType);
                sbQuery.Append(")");

                string sql = sbQuery.ToString();
                int returnValue = ExecuteNonQuery(transaction, sql);

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erro ao criar tabela: \"{tableStructure.Name}\" -- Erro: {ex.Message}");
            }
        }

        /// <summary>
        /// The table name is inserted unquoted, so it must be a valid SQL identifier. Errors are
        /// rewrapped with the table name and the original message only.
        /// </summary>
        public int DropTable(string tableName)
        {
            try
            {
                string sql = $"DROP TABLE {tableName};";
                int returnValue = ExecuteNonQuery(transaction, sql);

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erro ao executar DROP TABLE da tabela \"{tableName}\" -- Erro: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads table names from sqlite_master in name order. Any name starting with sqlite, in
        /// either case, is skipped, which excludes SQLite's internal tables such as
        /// sqlite_sequence.
        /// </summary>
        private List<string> ListTableNames()
        {
            string sql = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1";
            string tableName;
            List<string> returnValue = new List<string>();

            using (var cmd = new SQLiteCommand())
            {
                cmd.Transaction = transaction.GetSqLiteTransaction();
                cmd.CommandText = sql;

                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        tableName = dr["name"].ToString();

                        if (tableName.StartsWith("sqlite", StringComparison.CurrentCultureIgnoreCase))
                            continue;

                        returnValue.Add(tableName);
                    }
            }

            return returnValue;
        }

        public TableStructure GetTableStructure(string tableName)
        {
            string sql = $"PRAGMA table_info('{tableName?.Replace("'", "''")}');";
            TableStructure returnValue = null;

            using (var cmd = new SQLiteCommand())
            {
                cmd.Transaction = transaction.GetSqLiteTransaction();
                cmd.CommandText = sql;

                int i = 0;
                using (var dr = cmd.ExecuteReader())
                    while (dr.Read())
                    {
                        i++;

                        if (i == 1)
                        {
                            returnValue = new TableStructure();
                            returnValue.Name = tableName;
                            returnValue.ColumnDefitions = new List<TableColumnDefinition>();
                        }

                        returnValue.ColumnDefitions.Add(new TableColumnDefinition
                        {
                            CID = Convert.ToInt32(dr["cid"]),
                            Name = dr["name"].ToString(),
                            Type = dr["type"].ToString(),
                            NotNull = RalsaZo.Library.Parser.ToBool(dr["notnull"].ToString()),
                            DefaultValue = dr["dflt_value"].ToString(),
                            IsPrimaryKey = RalsaZo.Library.Parser.ToBool(dr["pk"].ToString()),
                        });
                    }
            }

            return returnValue;
        }

        /// <summary>
        /// Reconciles an existing table with its expected definition in three passes, matching
        /// columns by name without regard to case. First it adds missing columns. Next it rebuilds
        /// the table without each column that is no longer expected. Last it rebuilds the table
        /// with the expected type for each column whose declared type differs. The in-memory
        /// currentTableStructure is updated after every step, because each rebuild recreates the
        /// table from that list.
        /// </summary>
        public void CheckTableStructure(TableStructure tableStructure)
        {
            try
            {
                string tableName = tableStructure.Name;
                var currentTableStructure = GetTableStructure(tableName);

                // When ColumnDefitions is not null, currentTableColumns is the same list object as
                // currentTableStructure.ColumnDefitions, so columns added in the first pass also
                // appear in it.
                var currentTableColumns = currentTableStructure.ColumnDefitions ?? new List<TableColumnDefinition>();
                var expectedTableColumns = tableStructure.ColumnDefitions;

                #region "Creating columns"

                foreach (var expectedColumn in expectedTableColumns)
                {
                    var existingColumn = currentTableColumns.FirstOrDefault(a => string.Equals(a.Name, expectedColumn.Name, StringComparison.CurrentCultureIgnoreCase));
                    if (existingColumn == null)
                    {
                        CreateTableColumn(tableName, expectedColumn);
                        // The added column is recorded because later rebuilds copy and recreate
                        // the table from this list; without it they would lose the column.
                        currentTableStructure.ColumnDefitions.Add(expectedColumn);
                    }
                }

                #endregion "Creating columns"

                #region "Dropping columns"

                // The drop and alter passes assign new filtered lists to
                // currentTableStructure.ColumnDefitions. The list being enumerated here is
                // therefore not modified during the loop.
                foreach (var existingColumn in currentTableColumns)
                {
                    var expectedColumn = expectedTableColumns.FirstOrDefault(a => string.Equals(a.Name, existingColumn.Name, StringComparison.CurrentCultureIgnoreCase));
                    if (expectedColumn == null)
                    {
                        DropTableColumn(existingColumn.Name, currentTableStructure);
                        currentTableStructure.ColumnDefitions = currentTableStructure.ColumnDefitions.Where(a => !string.Equals(a.Name, existingColumn.Name, StringComparison.CurrentCultureIgnoreCase)).ToList();
                    }
                }

                #endregion "Dropping columns"

                #region "Alter columns"

                // Types are compared ordinally and case-sensitively, so INTEGER versus integer
                // counts as a change and triggers a full table rebuild. The rebuilt column is
                // removed and re-added at the end of the in-memory list, which matches its new
                // position in the recreated table.
                foreach (var expectedColumn in expectedTableColumns)
                {
                    var existingColumn = currentTableColumns.FirstOrDefault(a => string.Equals(a.Name, expectedColumn.Name, StringComparison.CurrentCultureIgnoreCase));
                    if (existingColumn != null)
                    {
                        if (!string.Equals(expectedColumn.Type, existingColumn.Type))
                        {
                            AlterTableColumn(expectedColumn, currentTableStructure);
                            currentTableStructure.ColumnDefitions = currentTableStructure.ColumnDefitions.Where(a => !string.Equals(a.Name, expectedColumn.Name, StringComparison.CurrentCultureIgnoreCase)).ToList();
                            currentTableStructure.ColumnDefitions.Add(expectedColumn);
                        }
                    }
                }

                #endregion "Alter columns"
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erro na checagem da estrutura da tabela: \"{tableStructure.Name}\" -- Erro: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Adds the column via ALTER TABLE ADD COLUMN using its Type only, not FullType. The error
        /// message reports FullType.
        /// </summary>
        private int CreateTableColumn(string tableName, TableColumnDefinition columnDefinition)
        {
            try
            {
                string sql = $"ALTER TABLE {tableName} ADD COLUMN {columnDefinition.Name} {columnDefinition.Type};";
                int returnValue = ExecuteNonQuery(transaction, sql);

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erro ao criar coluna: \"{columnDefinition.Name}\" do tipo: \"{columnDefinition.FullType}\" na tabela: \"{tableName}\" -- Erro: {ex.Message}");
            }
        }

        /// <summary>
        /// Changes a column's type by rebuilding the table in five steps. It copies all rows into a
        /// temporary table with the current columns, drops the original, and recreates it with the
        /// target column replaced by the new definition. It then copies the rows back by column
        /// name and drops the temporary table. The replaced column ends up last in the recreated
        /// table.
        /// </summary>
        private int AlterTableColumn(TableColumnDefinition columnDefinition, TableStructure currentTableStructure)
        {
            string columnName = columnDefinition.Name;

            try
            {
                string currentTableName = currentTableStructure.Name;
                // The temporary name is Temp_, the table name and a timestamp to the millisecond,
                // so repeated rebuilds of the same table get distinct names.
                string tmpTableName = $"Temp_{currentTableStructure.Name}_{DateTime.Now.ToString("yyyyMMddHHmmssfff")}";

                // Fails early when the column is missing from the in-memory structure, before any
                // table is created or dropped.
                if (!currentTableStructure.ColumnDefitions.Exists(a => string.Equals(a.Name, columnName, StringComparison.CurrentCultureIgnoreCase)))
                    throw new InvalidOperationException($"Tabela {currentTableName} não tem uma coluna {columnName}");

                //Create new temporary table
                TableStructure newTableStructure = new TableStructure();
                newTableStructure.Name = tmpTableName;
                newTableStructure.ColumnDefitions = currentTableStructure.ColumnDefitions;
                CreateTable(newTableStructure);

                //Copy current table data into temporary table
                CopyTable(currentTableName, tmpTableName, currentTableStructure.ColumnDefitions);

                //Delete current table
                DropTable(currentTableName);

                //Recreate current table with correct column type
                TableStructure newTableStructure2 = new TableStructure();
                newTableStructure2.Name = currentTableName;
                newTableStructure2.ColumnDefitions = currentTableStructure.ColumnDefitions.Where(a => !string.Equals(a.Name, columnName, StringComparison.CurrentCultureIgnoreCase)).ToList();
                newTableStructure2.ColumnDefitions.Add(columnDefinition);
                CreateTable(newTableStructure2);

                //Copy temporary table data to current table
                int returnValue = CopyTable(tmpTableName, currentTableName, newTableStructure2.ColumnDefitions);

                //Delete temporary table
                DropTable(tmpTableName);

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erro ao excluir coluna: \"{columnName}\" da tabela: \"{currentTableStructure.Name}\" -- Erro: {ex.Message}");
            }
        }

        /// <summary>
        /// Copies every row with INSERT INTO target (cols) SELECT cols FROM source, using the same
        /// column list on both sides, so every listed column must exist in both tables. For columns
        /// A and B, the text is INSERT INTO T2 (A, B) SELECT A, B FROM T1;.
        /// </summary>
        private int CopyTable(string fromTableName, string toTableName, List<TableColumnDefinition> tableColumns)
        {
            try
            {
                string columnNames = string.Join(", ", tableColumns.Select(a => a.Name));
                string sql = $"INSERT INTO {toTableName} ({columnNames}) SELECT {columnNames} FROM {fromTableName};";
                int returnValue = ExecuteNonQuery(transaction, sql);

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erro ao copiar dados da tabela \"{fromTableName}\" para a tabela \"{toTableName}\" -- Erro: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes a column with the same temporary-table rebuild as AlterTableColumn. The table is
        /// recreated from the remaining columns and only those are copied back, so the dropped
        /// column's data is discarded.
        /// </summary>
        private int DropTableColumn(string columnName, TableStructure currentTableStructure)
        {
            try
            {
                string currentTableName = currentTableStructure.Name;
                string tmpTableName = $"Temp_{currentTableStructure.Name}_{DateTime.Now.ToString("yyyyMMddHHmmssfff")}";

                if (!currentTableStructure.ColumnDefitions.Exists(a => string.Equals(a.Name, columnName, StringComparison.CurrentCultureIgnoreCase)))
                    throw new InvalidOperationException($"Tabela {currentTableName} não tem uma coluna {columnName}");

                //Create new temporary table
                TableStructure newTableStructure = new TableStructure();
                newTableStructure.Name = tmpTableName;
                newTableStructure.ColumnDefitions = currentTableStructure.ColumnDefitions;
                CreateTable(newTableStructure);

                //Copy current table data into temporary table
                CopyTable(currentTableName, tmpTableName, currentTableStructure.ColumnDefitions);

                //Delete current table
                DropTable(currentTableName);

                //Recreate current table without excluded column
                TableStructure newTableStructure2 = new TableStructure();
                newTableStructure2.Name = currentTableName;
                newTableStructure2.ColumnDefitions = currentTableStructure.ColumnDefitions.Where(a => !string.Equals(a.Name, columnName, StringComparison.CurrentCultureIgnoreCase)).ToList();
                CreateTable(newTableStructure2);

                //Copy temporary table data to current table
                int returnValue = CopyTable(tmpTableName, currentTableName, newTableStructure2.ColumnDefitions);

                //Delete temporary table
                DropTable(tmpTableName);

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erro ao excluir coluna: \"{columnName}\" da tabela: \"{currentTableStructure.Name}\" -- Erro: {ex.Message}");
            }
        }

        /// <summary>
        /// Applies a sync payload and returns the total rows reported by all delete and insert
        /// statements. Incremental syncs first delete rows absent from each table's id list; full
        /// syncs skip that pass. Insert mode is chosen only when the sync is full and the database
        /// is empty; every other case uses InsertOrReplace.
        /// </summary>
        public long SaveSyncData(SyncData syncData, bool isSyncFull, bool emptyDatabase)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            long returnValue;
            long rowsAffected = 0;

            // Table definitions are fetched again here, by blocking on the async call, independent
            // of CheckDatabaseStructure.
            var tableStructureList = ErpFactory.CreatePdvTableStructureBusiness().ListTableStructureAsync(ErpFactory.CreateRequestInfo()).GetAwaiter().GetResult();

            if (!isSyncFull)
            {
                returnValue = SyncDataDeleteOperations(tableStructureList, syncData);
                rowsAffected += returnValue;
                Log.WriteInformation($"SyncDesktop -- Deleted Records: {returnValue.ToString("#,##0")}");
            }

            SqlOperationType sqlOperationType = (isSyncFull && emptyDatabase) ? SqlOperationType.Insert : SqlOperationType.InsertOrReplace;
            returnValue = SyncDataInsertOperations(tableStructureList, syncData, sqlOperationType, isSyncFull);
            rowsAffected += returnValue;
            Log.WriteInformation($"SyncDesktop -- Inserted/Replaceded Records: {returnValue.ToString("#,##0")}");

            stopWatch.Stop();

            Log.WriteInformation($"SaveSyncData() executado -- {rowsAffected.ToString("#,##0")} linhas afetadas -- {stopWatch.ElapsedMilliseconds.ToString("#,##0")} ms");

            return rowsAffected;
        }

        /// <summary>
        /// Uses reflection over every List&lt;T&gt; property of the payload and skips any property
        /// whose name has no matching table structure. Each matched property needs a companion
        /// property named with the IdsList suffix, read as List&lt;long&gt;, or an exception is
        /// thrown. A null or empty id list deletes nothing.
        /// </summary>
        private long SyncDataDeleteOperations(List<TableStructure> tableStructureList, SyncData syncData)
        {
            Type type = syncData.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();

            int rowsAffected = 0;
            long returnValue = 0;
            foreach (var propertyInfo in propertyInfos)
            {
                if (propertyInfo.PropertyType.IsGenericType && (propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    TableStructure tableStructure = UtilsDesktop.GetTableStructure(propertyInfo.Name, tableStructureList);
                    if (tableStructure == null)
                        continue;

                    var idsListPropertyInfo = type.GetProperty($"{propertyInfo.Name}IdsList");
                    if (idsListPropertyInfo == null)
                        throw new InvalidOperationException($"Objeto: {type.FullName} tem uma propriedade: { propertyInfo.Name} mas não tem uma propriedade: { propertyInfo.Name}IdsList");

                    var listIds = (List<long>)idsListPropertyInfo.GetValue(syncData, null);
                    if (listIds != null && listIds.Count > 0)
                    {
                        // Keeps only rows whose first-column value is in the id list. For ids [3,
                        // 7], the text is DELETE FROM T WHERE <first column> NOT IN (3,7);.
                        string sql = GetDeleteSqlNotIn(tableStructure, listIds);
                        rowsAffected = ExecuteNonQuery(transaction, sql);
                        returnValue += rowsAffected;
                    }
                }
            }

            return returnValue;
        }

        private string GetDeleteSqlNotIn(TableStructure tableStructure, List<long> listIds)
        {
            // The first column definition is taken as the key, so the expected structure must list
            // the key column first.
            string primaryKeyColumnName = tableStructure.ColumnDefitions[0].Name;
            string sql = $"DELETE FROM {tableStructure.Name} WHERE {primaryKeyColumnName} NOT IN ({ string.Join(",", listIds)});";

            return sql;
        }

        /// <summary>
        /// For every List&lt;T&gt; property with a matching table, prunes stale rows for a fixed
        /// set of tables and then writes the items. The five button-related lists are always pruned
        /// to the incoming ids. ComboItems and ComboItemTags are pruned only on a full sync. Other
        /// tables only receive inserts in this pass.
        /// </summary>
        private long SyncDataInsertOperations(List<TableStructure> tableStructureList, SyncData syncData, SqlOperationType sqlOperationType, bool isSyncFull)
        {
            Type type = syncData.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();

            long rowsAffected = 0;
            long returnValue = 0;
            foreach (var propertyInfo in propertyInfos)
            {
                if (propertyInfo.PropertyType.IsGenericType && (propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    string name = propertyInfo.Name;

                    TableStructure tableStructure = UtilsDesktop.GetTableStructure(propertyInfo.Name, tableStructureList);
                    if (tableStructure == null)
                        continue;

                    var listItems = (System.Collections.IList)propertyInfo.GetValue(syncData, null);

                    List<long> listIds = null;
                    // Selection is by property name, so a property absent from these cases gets no
                    // pruning.
                    switch (name)
                    {
                        case "ButtonGroups": { listIds = syncData.ButtonGroups.Select(x => Convert.ToInt64(x.ID)).ToList(); break; }
                        case "Buttons": { listIds = syncData.Buttons.Select(x => Convert.ToInt64(x.ID)).ToList(); break; }
                        case "ButtonGroupPrinters": { listIds = syncData.ButtonGroupPrinters.Select(x => Convert.ToInt64(x.ID)).ToList(); break; }
                        case "ButtonItemComboPrinters": { listIds = syncData.ButtonItemComboPrinters.Select(x => Convert.ToInt64(x.ID)).ToList(); break; }
                        case "ButtonComboItemPrinters": { listIds = syncData.ButtonComboItemPrinters.Select(x => Convert.ToInt64(x.ID)).ToList(); break; }
                        case "ComboItems": { if (isSyncFull) listIds = syncData.ComboItems.Select(x => Convert.ToInt64(x.ID)).ToList(); break; }
                        case "ComboItemTags": { if (isSyncFull) listIds = syncData.ComboItemTags.Select(x => Convert.ToInt64(x.ID)).ToList(); break; }
                    }

                    // An empty incoming list skips pruning, so a table whose list arrives empty
                    // keeps all its existing rows.
                    if (listIds != null && listIds.Count() > 0)
                    {
                        string sql = GetDeleteSqlNotIn(tableStructure, listIds);
                        rowsAffected = ExecuteNonQuery(transaction, sql);
                        returnValue += rowsAffected;
                    }

                    rowsAffected = SyncDataInsertItems(tableStructure, listItems, sqlOperationType);
                    returnValue += rowsAffected;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Generates one statement per item and executes them in groups of QUERY_BUFFER. The result
        /// is the sum of the counts returned by each batch. A null list returns 0, and an empty
        /// list executes nothing.
        /// </summary>
        private long SyncDataInsertItems(TableStructure tableStructure, System.Collections.IList listItems, SqlOperationType sqlOperationType)
        {
            if (listItems == null)
                return 0;

            string sql;
            StringBuilder sbQuery = new StringBuilder();
            int i = 0;
            int rowsAffected = 0;
            long returnValue = 0;
            for (int j = 0; j < listItems.Count; j++)
            {
                i++;

                sql = GetSqlInsertOrUpdateFromObject(tableStructure, listItems[j], sqlOperationType);
                sbQuery.AppendLine(sql);

                // i counts the statements in the current buffer, and the last item forces a flush
                // so a partial batch is never left unsent. With 1,001 items, flushes happen at j =
                // 999 and again at j = 1000, the last index.
                if (i >= QUERY_BUFFER || j == (listItems.Count - 1))
                {
                    sql = sbQuery.ToString();
                    rowsAffected = ExecuteNonQuery(transaction, sql);
                    returnValue += rowsAffected;

                    i = 0;
                    sbQuery = new StringBuilder();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Concatenates GenerateTableSnapshot output for every user table in name order, each
        /// followed by CRLF. Internal sqlite tables are excluded by ListTableNames.
        /// </summary>
        public string GenerateDatabaseSnapShot()
        {
            StringBuilder sb = new StringBuilder();

            List<string> tables = ListTableNames();
            foreach (string table in tables)
            {
                string sql = GenerateTableSnapshot(transaction, table);
                sb.Append(sql);
                sb.Append("\r\n");
            }

            var returnValue = sb.ToString();

            return returnValue;
        }
        #endregion "Methods"
    }
}
