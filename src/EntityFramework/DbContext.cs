/*
 * Stores and reads objects in SQL Server tables, turning JSON or a short text command into SQL.
 * ExecuteQuery and ExecuteQueryReader pick an operation from the command's keyword and call the
 * public methods. Those methods build an object from JSON with ClassBuilder, get SQL text from
 * DbOperation, and run it through ExecuteNonQuery or ExecuteInsertNonQuery. Property values are
 * written as encrypted, base64, "data:"-prefixed parameters; the readers decrypt such columns,
 * guess their types, rebuild objects and attach the row found through the table's foreign key.
 * Work runs synchronously on one connection and one command held in fields, and every returned
 * task is already finished.
 */
namespace PelvoNia.EntityFramework
{
    using Newtonsoft.Json;
    using PelvoNia.Extension;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using PelvoNia.EntityFramework.Interface;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using Microsoft.Data.SqlClient;
    using System.Linq;
    using System.Threading;

    public class DbContext:IDbContext
    {
        /// <summary>
        /// Opened at the start and closed at the end of each database call, so one instance runs
        /// one call at a time; ForeignKeyObject clones it to read beside an open reader.
        /// </summary>
        private SqlConnection Connection;
        /// <summary>
        /// Shared by every method; each call sets its Connection and CommandText again, and
        /// parameters are cleared only in SetParameterToCommand.
        /// </summary>
        private SqlCommand Command;        
        /// <summary>
        /// Supplies the SQL text builders and the SecurityUtilities that encrypts written values;
        /// the readers take their decrypting SecurityUtilities from a new DbOperation instead.
        /// </summary>
        private DbOperation DbOperation;
        /// <summary>
        /// Parses the text commands given to ExecuteQuery and ExecuteQueryReader.
        /// </summary>
        private IQueryEngine queryEngine;

        /// <summary>
        /// Creates the connection, command and helpers once; nothing touches the database until a
        /// method runs.
        /// </summary>
        public DbContext(string connectionString)
        {
            Connection= new SqlConnection(connectionString);
            Command= new SqlCommand();
            DbOperation = new DbOperation();
            queryEngine= new  QueryEngine();
        }

        public Task ExecuteScalar(string query)
        {
            // Starts as a finished task and is replaced by a faulted one only on SqlException; any
            // other exception is thrown straight to the caller.
            var task = Task.CompletedTask;
           
            try
            {
                Connection.Open();
                using (Command)
                {
                    Command.Connection = Connection;
                    Command.CommandText = query;                   
                    Command.ExecuteScalar();
                }
            }
            catch (SqlException ex)
            {
                task = Task.FromException(ex);                
            }
            finally 
            {
                Connection.Close();
            }
            return task;
            
        }

        public Task ExecuteNonQuery(string query)
        {
            var task = Task.CompletedTask;
          
            try
            {
                Connection.Open();
                using (Command)
                {
                    Command.Connection = Connection;
                    Command.CommandText = query;
                    Command.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                task = Task.FromException(ex);
            }
            finally
            {
                Connection.Close();
            }
            return task;
        }

        /// <summary>
        /// Inser sql
        /// </summary>
        /// <param name="query"></param>
        /// <param name="value"></param>
        public Task ExecuteInsertNonQuery(string query,object value) {
            // Used for insert, update and delete, whose SQL refers to @ds_ parameters that only
            // SetParameterToCommand creates from the object's properties.
            var task = Task.CompletedTask;
         
            try
            {
                Connection.Open();
                using (Command)
                {
                    Command.Connection = Connection;
                    Command.CommandText = query;
                    // Parameters go on the shared Command; SetParameterToCommand clears the ones
                    // left over from an earlier call on this instance first.
                    SetParameterToCommand(value,ref Command,DbOperation.SecurityUtilities);
                    Command.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                task = Task.FromException(ex);
            }
            finally
            {
                Connection.Close();
            }
            return task;
        }

        private void SetParameterToCommand(object value,ref SqlCommand sqlCommand,SecurityUtilities securityUtilities) {
            // Clearing first matters because Command is shared; parameters from an earlier
            // statement would otherwise stay attached.
            sqlCommand.Parameters.Clear();
            var valuesType = value.GetType();
            var properties = valuesType.GetProperties();

            foreach (var property in properties)
            {
                object val = property.GetValue(value);
                // Every value, ID included, is encrypted here; the stored text is "data:" followed
                // by base64 of the encrypted bytes, which is how the readers know a column must be
                // decrypted.
                val = "data:" + Convert.ToBase64String(securityUtilities.EncryptObject(val));

                // ID is matched by exact, case-sensitive name and bound as a plain int, not
                // encrypted; a non-numeric ID throws FormatException and a null one
                // NullReferenceException.
                if (property.Name == "ID")
                {
                    sqlCommand.Parameters.AddWithValue("@ds_ID", int.Parse(property.GetValue(value).ToString()));
                }
                else if ((property.Name).Contains("ForeignKey",StringComparison.OrdinalIgnoreCase))
                {
                    // The target table is read from the object's own ForeignTable property after
                    // both HtmlStringExtension filters.
                    var table = HtmlStringExtension.RemoveSymbol(HtmlStringExtension.RemoveCharacter((DbOperation.GetPropertyValueByName("ForeignTable", value)).ToString()));
                    var val2 = property.GetValue(value).ToString();
                    // Example: property ForeignKeyID with ForeignTable "Customer" gives key "ID"
                    // and parameter @ds_CustomerID bound to int.Parse of the value; ForeignKeyCode
                    // gives the same parameter name but the encrypted value. Replace is
                    // case-sensitive, so "foreignkeyID" keeps its whole name and is also
                    // encrypted.
                    var key = property.Name.Replace("ForeignKey", "").Trim();
                    if (key.Equals("ID")) 
                    {
                        sqlCommand.Parameters.AddWithValue("@ds_" + table + "ID", int.Parse(val2));

                    }
                    else
                    {
                        sqlCommand.Parameters.AddWithValue("@ds_" + table + "ID", val);
                    }
                   
                }
                else
                {
                    // All other properties, including ForeignTable and a filter's Operator1,
                    // Operator2 and Condition helpers, become encrypted parameters too.
                    sqlCommand.Parameters.AddWithValue("@ds_" + property.Name, val);
                }

            }
        }

        /// <summary>
        /// Splits a constraint name on underscores, dropping empty pieces, and returns the piece at
        /// index: for FK_Customer_ID, index 1 gives Customer and index 2 gives ID. A name with too
        /// few pieces throws IndexOutOfRangeException.
        /// </summary>
        private string GetTableOrColumnName(string foreignConstraintName, int index)
        {
            string constraint = foreignConstraintName.Split('_', StringSplitOptions.RemoveEmptyEntries)[index].Trim();
            return constraint;
        }

        /// <summary>
        /// Brackets a table or column name for SQL Server, doubling any ] inside, so a[b]c becomes
        /// [a[b]]c].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Loads the row that the current reader row points to through the table's foreign key, as
        /// a ClassBuilder object named after the foreign table; returns null when the table has no
        /// foreign key or no row matches. _ForeignTableName gets the foreign table name, or an
        /// empty string when there is no key.
        /// </summary>
        private object ForeignKeyObject(string tableName,SqlDataReader sqlDataReader, SqlConnection connection,out string _ForeignTableName)
        {

            SqlCommand command = new SqlCommand();           
            // A connection of its own, so this runs beside the caller's open reader without
            // multiple active result sets.
            connection = (SqlConnection)((ICloneable)connection).Clone();
            using (connection)
            using (command)
            {
                connection.Open();
                // The restriction array (catalog, schema, table, constraint) filters the
                // ForeignKeys schema collection by table name only.
                DataTable schemaTable = connection.GetSchema("ForeignKeys", new string[] { null, null, tableName, null });

                string foreignTable = string.Empty;
                string foreignColoumn = string.Empty;
                DataTableReader dataTableReader = new DataTableReader(schemaTable);
                object foreignValue = null;

                if (dataTableReader.HasRows)
                {

                    using (dataTableReader)
                    {
                        // With several foreign keys each schema row overwrites the previous
                        // values, so only the last constraint read is followed.
                        while (dataTableReader.Read())
                        {
                            // Column 2 of the schema row is parsed as the constraint name, which
                            // must split as prefix_Table_Column.
                            foreignTable = GetTableOrColumnName(dataTableReader[2].ToString(), 1);

                            foreignColoumn = GetTableOrColumnName(dataTableReader[2].ToString(), 2);
                        }
                    }

                    ClassBuilder classBuilder = new ClassBuilder(foreignTable);
                    List<DataSet> dataSets = new List<DataSet>();

                    // The current row must have a column named after the foreign table plus ID,
                    // e.g. CustomerID for table Customer.
                    object foreignColumnValue = sqlDataReader.GetValue(foreignTable + "ID");

                    command.Connection = connection;
                    // Names are bracketed and the key value goes in as a parameter, so only
                    // identifiers enter the SQL text.
                    command.CommandText = "SELECT * FROM " + QuoteIdentifier(foreignTable) + " WHERE " + QuoteIdentifier(foreignColoumn) + " = @ds_foreignValue";
                    command.Parameters.AddWithValue("@ds_foreignValue", foreignColumnValue);

                    SqlDataReader readerForeign = command.ExecuteReader();
                    // A fresh DbOperation supplies the SecurityUtilities that decrypts the foreign
                    // row's data: columns.
                    var security = new DbOperation().SecurityUtilities;
                    using (readerForeign)
                    {
                        int count = readerForeign.FieldCount;

                        while (readerForeign.Read())
                        {

                            for (int index = 0; index < count; index++)
                            {
                                string columnName = readerForeign.GetName(index);
                                object columnValue = readerForeign[index];
                                // Columns whose name contains ID (case-sensitive) are kept raw and
                                // typed int; other columns are kept only if their text holds
                                // data:, and the rest are left out of the object.
                                if (columnName.Contains("ID") )
                                {
                                    var d_Set = new DataSet()
                                    {
                                        Name = columnName,
                                        Type = typeof(int),
                                        Value = columnValue,
                                    };
                                    dataSets.Add(d_Set);
                                }
                                else if ((columnValue.ToString()).Contains("data:"))
                                {
                                    // Strips the prefix, decodes the base64 and decrypts; the
                                    // resulting text is what ConvertToType and ReadValue work
                                    // from.
                                    columnValue = (security.Decrypt(Convert.FromBase64String(columnValue.ToString().Replace("data:", ""))));
                                    var type = ConvertToType(columnValue.ToString());
                                    // If decryption yields the text incorrect key, the stored
                                    // data: text is kept; its type was already guessed from
                                    // incorrect key as string, so ReadValue returns that raw text
                                    // unchanged.
                                    if ((columnValue.ToString())== "incorrect key") 
                                    {
                                        columnValue = readerForeign[index];
                                    }
                                    var d_Set = new DataSet()
                                    {
                                        Name = columnName,
                                        Type = type,
                                        Value = ReadValue(columnValue.ToString(), type)
                                    };
                                    dataSets.Add(d_Set);
                                }
                            }

                            // Rebuilt after each foreign row, so with several matches the object
                            // for the last row read is returned.
                            foreignValue = classBuilder.CreateObjectWithPropertyValue(dataSets);
                        }
                    }


                }
                _ForeignTableName= foreignTable;
                return foreignValue;


            }
        }
     

        /// <summary>
        /// Reads rows of tableName filtered by the properties of queryCondition and turns each row
        /// into an object; count 0 means all rows, otherwise SELECT TOP count.
        /// </summary>
        public Task<IEnumerable<object>> ExecuteReader(string tableName, object queryCondition,int count=0)
        {
            // The table name passes through both HtmlStringExtension filters before it is quoted
            // into the SQL.
            tableName = HtmlStringExtension.RemoveSymbol(HtmlStringExtension.RemoveCharacter(tableName));
            var query = string.Empty;
            if (count == 0)
            {
                // SelectConditonQuery writes the WHERE text from queryCondition's property names;
                // their values are bound below as @ds_ parameters.
                query = "SELECT * FROM " + QuoteIdentifier(tableName) + SelectConditonQuery(queryCondition);
            }
            else
            {
                query = "SELECT TOP " + count.ToString() + " *  FROM " + QuoteIdentifier(tableName) + SelectConditonQuery(queryCondition);
            }

            using (Command)
            {
                // Open sits outside the try, so a failed open skips the Close in finally, when
                // there is nothing to close.
                Connection.Open();
                try
                {
                    Command.Connection = Connection;
                    Command.CommandText = query;
                    var dbsecurity = new DbOperation().SecurityUtilities;
                    // Filter values go through the same encryption as stored values, so a WHERE on
                    // a non-ID column compares with the stored data: text; the ID property is
                    // bound as a plain int.
                    SetParameterToCommand(queryCondition, ref Command,dbsecurity);
                    var classBuilder = new ClassBuilder(tableName);
                    SqlDataReader reader = Command.ExecuteReader();
                    List<object> objects = new List<object>();
                    using (reader)
                    {
                        while (reader.Read())
                        {
                            var fieldCount = reader.FieldCount;
                            // Each row object is built from its own columns only.
                            List<DataSet> dataSets = new List<DataSet>();
                           

                            for (int index = 0; index < fieldCount; index++)
                            {
                                string columnName = reader.GetName(index);
                                object columnValue = reader[index];
                               

                                // Contains("ID") is case-sensitive and matches any column with ID
                                // in its name, e.g. CustomerID; the raw value is kept and typed
                                // int.
                                if ((columnName).Contains("ID"))
                                {
                                    var d_Set = new DataSet()
                                    {
                                        Name = columnName,
                                        Type = typeof(int),
                                        Value = columnValue,
                                    };

                                    dataSets.Add(d_Set);
                                }

                                // A separate if rather than else if, unlike ForeignKeyObject: an
                                // ID-named column whose text holds data: adds a second entry with
                                // the decrypted value.
                                if ((columnValue.ToString()).Contains("data:"))
                                {
                                    columnValue = (dbsecurity.Decrypt(
                                        Convert.FromBase64String(columnValue.ToString().Replace("data:", ""))));

                                    var type = ConvertToType(columnValue.ToString());
                                    if ((columnValue.ToString())== "incorrect key") 
                                    {
                                        columnValue = reader[index];
                                    }
                                    var d_Set = new DataSet()
                                    {
                                        Name = columnName,
                                        Type = type,
                                        Value = ReadValue(columnValue.ToString(), type),
                                    };

                                    dataSets.Add(d_Set);
                                }
                            }

                            // This runs once per row, after its columns, so the foreign row is
                            // fetched and added once for each record.
                            object foreignKeyObject=ForeignKeyObject(tableName,reader, Connection, out string foreignTableName);
                            if (foreignKeyObject!=null) 
                            {
                                var d_Set = new DataSet()
                                {
                                    Name = foreignTableName,
                                    Type = typeof(object),
                                    Value = foreignKeyObject,
                                };
                                dataSets.Add(d_Set);
                            }    
                            // Columns matching neither test are not in the built object; a found
                            // foreign object appears as a property named after the foreign table.
                            var data_record = classBuilder.CreateObjectWithPropertyValue(dataSets);
                            objects.Add(data_record);
                        }
                        // All rows are read before returning, so the task is already complete.
                        return Task.FromResult(objects as IEnumerable<object>);
                    }
                }
                finally
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Same row-to-object conversion as the filtered overload, but with no WHERE clause and
        /// without clearing or setting parameters on the shared Command.
        /// </summary>
        public Task<IEnumerable<object>> ExecuteReader(string tableName,int count=0)
        {
            tableName = HtmlStringExtension.RemoveSymbol(HtmlStringExtension.RemoveCharacter(tableName));

            var query = string.Empty;
           if (count == 0)
            {
                query = "SELECT * FROM " + QuoteIdentifier(tableName);
            }
            else
            {
                query = "SELECT  TOP "+count.ToString()+" *  FROM " + QuoteIdentifier(tableName);
            }
            
            var returnado = new List<object>();
            Connection.Open();
            try
            {
                Command.Connection = Connection;
                Command.CommandText = query;
                var dbsecurity= new DbOperation().SecurityUtilities;
                var classBuilder = new ClassBuilder(tableName);
                SqlDataReader reader = Command.ExecuteReader();
                using (reader)
                {
                    while(reader.Read())
                        {
                            var fieldCount = reader.FieldCount;
                            List<DataSet> dataSets = new List<DataSet>();
                            for (int index = 0; index < fieldCount; index++)
                            {

                                string columnName = reader.GetName(index);
                                object columnValue = reader[index];

                                if ((columnName).Contains("ID"))
                                {
                                    var d_Set = new DataSet()
                                    {
                                        Name = columnName,
                                        Type = typeof(int),
                                        Value = columnValue,
                                    };
                                    dataSets.Add(d_Set);
                                }

                                if ((columnValue.ToString()).Contains("data:")) 
                                {
                                columnValue = (dbsecurity.Decrypt(
                                        Convert.FromBase64String(columnValue.ToString().Replace("data:", ""))));

                                var type = ConvertToType(columnValue.ToString());
                                if ((columnValue.ToString())== "incorrect key") 
                                {
                                    // Here the fallback keeps the raw value's text; either way
                                    // ReadValue gets the stored data: string.
                                    columnValue = reader[index].ToString();                                  
                                }
                                var d_Set= new DataSet()
                                {
                                    Name = columnName,
                                    Type = type,
                                    Value = ReadValue(columnValue.ToString(), type)
                                };
                                dataSets.Add(d_Set);
                                }
                            }
                            object foreignKeyObject = ForeignKeyObject(tableName, reader, Connection, out string foreignTableName);
                            if (foreignKeyObject != null)
                            {
                                var d_Set = new DataSet()
                                {
                                    Name = foreignTableName,
                                    Type = typeof(object),
                                    Value = foreignKeyObject,
                                };
                                dataSets.Add(d_Set);
                            }

                        var data_record = classBuilder.CreateObjectWithPropertyValue(dataSets);
                            returnado.Add(data_record);

                       }
                        return Task.FromResult(returnado as IEnumerable<object>);
                }
            }
            finally
            {
                Connection.Close();
            }
        }
        /// <summary>
        /// Creates the table from the JSON's shape and then inserts the JSON as a row; the insert
        /// runs only after the table statement has finished, and a SqlException from either
        /// surfaces from Wait as an AggregateException.
        /// </summary>
        public Task Add(string tableName, string jsonString)
        {
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(jsonString)) 
            {
                throw new ArgumentNullException("Table Name or JsonString cannot be null");
            }
            var classBuiler = new ClassBuilder(tableName);
            // DataSet.GetDataSets turns the JSON into name, type and value entries, from which
            // ClassBuilder makes the object whose properties drive both the SQL and the @ds_
            // parameters.
            var dataSets = DataSet.GetDataSets(jsonString);
            var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
            var tablequery = DbOperation.CreateTableSql(tableName, Tableobj);
            ExecuteNonQuery(tablequery).Wait();
            var jsonquery = DbOperation.InsertTableColumn(tableName, Tableobj);
            ExecuteInsertNonQuery(jsonquery, Tableobj).Wait();

            return Task.CompletedTask;

        }

        public Task Modify(string tableName,string jsonString)
        {

            var classBuiler = new ClassBuilder(tableName);
            var dataSets = DataSet.GetDataSets(jsonString);
            var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
            var modifyQuery = DbOperation.UpdateTableSql(tableName, Tableobj);
            ExecuteInsertNonQuery(modifyQuery, Tableobj).Wait();
            return Task.CompletedTask;

        }
        /// <summary>
        /// This method is used to change primary key
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="jsonString"></param>
        public Task ModifyPrimaryKey(string tableName,string jsonString)
        {
            var classBuiler = new ClassBuilder(tableName);
            var dataSets = DataSet.GetDataSets(jsonString);
            var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
            // The key is dropped first because ALTER COLUMN fails on a column that a constraint
            // depends on.
            var dropPrimaryKeyQuery = DbOperation.AlterTable(tableName, Tableobj,"dropprimarykey");
            ExecuteNonQuery(dropPrimaryKeyQuery).Wait();
            // The column is the object's first property with PK_ removed: a property PK_Code
            // alters column [Code]. An object with no properties throws NullReferenceException
            // here.
            var primaryColumnName = Tableobj.GetType().GetProperties().FirstOrDefault().Name;
            // NVARCHAR(300) NOT NULL makes the column usable as a key: key columns must not allow
            // NULL, and 300 characters take 600 bytes, within SQL Server's 900-byte index key
            // limit.
            var alterColumnQuery = "ALTER TABLE "+ QuoteIdentifier(tableName)+" ALTER COLUMN  "+ QuoteIdentifier(primaryColumnName.Replace("PK_","").Trim()) + " NVARCHAR(300) NOT NULL";
            ExecuteNonQuery(alterColumnQuery).Wait();
            Thread.Sleep(500);
            var addPrimarykeyQuery = DbOperation.AlterTable(tableName, Tableobj, "addprimarykey");            
            ExecuteNonQuery(addPrimarykeyQuery).Wait();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops the unique constraint and adds it again from the same JSON, with a 100 ms pause
        /// between; a failed drop throws before the add runs.
        /// </summary>
        public Task ModifyUnique(string tableName, string jsonString)
        {            

            DropUnique(tableName, jsonString).Wait();
            Thread.Sleep(100);
            AddUnique(tableName, jsonString).Wait();

            return Task.CompletedTask;
        }

        public Task AddColumn(string tableName,string jsonString)
        {

            var classBuiler = new ClassBuilder(tableName);
            var dataSets = DataSet.GetDataSets(jsonString);
            var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
            // AlterTable is told the change by action name: addColumn here, with dropcolumn,
            // dropunique, addunique and the primary key actions used elsewhere.
            var addColumnQuery = DbOperation.AlterTable(tableName, Tableobj,"addColumn");
            ExecuteNonQuery(addColumnQuery).Wait();

            return Task.CompletedTask;

        }

        public Task AddUnique(string tableName, string jsonString)
        {

            var classBuiler = new ClassBuilder(tableName);
            var dataSets = DataSet.GetDataSets(jsonString);
            var tableObj = classBuiler.CreateObjectWithPropertyValue(dataSets);

            // As with primary keys, the first property names the column once UQ_ is removed
            // (UQ_Email alters [Email]), and it becomes NVARCHAR(300) NOT NULL before the
            // constraint is added.
            var alterColumnQuery = "ALTER TABLE  " + QuoteIdentifier(tableName) + " ALTER COLUMN " + QuoteIdentifier(tableObj.GetType().GetProperties().FirstOrDefault().Name.Replace("UQ_", "").Trim()) + " NVARCHAR(300) NOT NULL";
            ExecuteNonQuery(alterColumnQuery).Wait();

            var addUniqueObjQuery = DbOperation.AlterTable(tableName, tableObj, "addunique");
            ExecuteNonQuery(addUniqueObjQuery).Wait();

            return Task.CompletedTask;

        }

        public Task DropColumn(string tableName, string jsonString)
        {
            var classBuiler = new ClassBuilder(tableName);
            var dataSets = DataSet.GetDataSets(jsonString);
            var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
            var dropColumnQuery = DbOperation.AlterTable(tableName, Tableobj, "dropcolumn");
            ExecuteNonQuery(dropColumnQuery).Wait();

            return Task.CompletedTask;
        }

        public Task DropUnique(string tableName, string jsonString)
        {
            var classBuiler = new ClassBuilder(tableName);
            var dataSets = DataSet.GetDataSets(jsonString);
            var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
            var dropColumnQuery = DbOperation.AlterTable(tableName, Tableobj, "dropunique");
            ExecuteNonQuery(dropColumnQuery).Wait();

            return Task.CompletedTask;
        }

        public Task Delete(string tableName,string jsonString)
        {
            var classBuiler = new ClassBuilder(tableName);
            var dataSets = DataSet.GetDataSets(jsonString);
            var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
            var deleteQuery = DbOperation.DeleteTableCoumnSql(tableName, Tableobj);
            // ExecuteInsertNonQuery is used so the object's properties are bound as @ds_
            // parameters for the DELETE text.
            ExecuteInsertNonQuery(deleteQuery, Tableobj).Wait();
            return Task.CompletedTask;

        }

        /// <summary>
        /// Drops the whole table by name; no JSON is needed.
        /// </summary>
        public Task Drop(string tableName)
        {

            var Qiery = DbOperation.DropTableSql(tableName);
            ExecuteNonQuery(Qiery).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the matching rows as JSON array text; a null or empty jsonString reads without a
        /// filter and count 0 reads all rows. Result does not block, since the task is already
        /// complete.
        /// </summary>
        public Task<string> Get(string tableName, string jsonString=null,int count=0)
        {
            IEnumerable<object> objectArray=null;
            if (!string.IsNullOrEmpty(jsonString))
            {
                var classBuiler = new ClassBuilder(tableName);
                var dataSets = DataSet.GetDataSets(jsonString);
                var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
                objectArray = ExecuteReader(tableName, Tableobj,count).Result;
            }
            else 
            {
                objectArray = ExecuteReader(tableName,count).Result;
            }
            return Task.FromResult(JsonConvert.SerializeObject(objectArray));

        }

        /// <summary>
        /// Same as Get but returns the built objects instead of JSON; ExecuteQueryReader reads
        /// through it.
        /// </summary>
        public Task<IEnumerable<object>> GetObject(string tableName, string jsonString = null,int count=0)
        {
            IEnumerable<object> objectEnumerator = null;
            if (!string.IsNullOrEmpty(jsonString))
            {
                var classBuiler = new ClassBuilder(tableName);
                var dataSets = DataSet.GetDataSets(jsonString);
                var Tableobj = classBuiler.CreateObjectWithPropertyValue(dataSets);
                objectEnumerator = ExecuteReader(tableName, Tableobj,count).Result ;
            }
            else
            {
                objectEnumerator = ExecuteReader(tableName,count: count).Result ;
            }
            return Task.FromResult(objectEnumerator);
        }


        #region private methods
        /// <summary>
        /// Lets only =, &gt;, &lt; and != into the SQL text; any other operand, such as &gt;= or
        /// null, becomes =.
        /// </summary>
        private string GetOperator(string operand)
        {         
            string _operator = string.Empty;
            switch (operand)
            {
                case "=":
                    _operator = "=";
                    break;
                case ">":
                    _operator = ">";
                    break;
                case "<":
                    _operator = "<";
                    break;
                case "!=":
                    _operator = "!=";
                    break;
                default:
                    _operator = "=";
                    break;

            }
            return _operator;
        }

        /// <summary>
        /// Maps or to OR and contains or contain to CONTAINS, ignoring case; any other word gives
        /// AND. A null condition throws NullReferenceException.
        /// </summary>
        private string GetCondition(string condition)
        {          
            string _condition = "AND";
            if (condition.Equals("or",StringComparison.OrdinalIgnoreCase)) 
            {
                _condition= "OR";
            }
            else if (condition.Equals("contains", StringComparison.OrdinalIgnoreCase) || condition.Equals("contain", StringComparison.OrdinalIgnoreCase))
            {
                _condition = "CONTAINS";
            }

            return _condition;
        }
        /// <summary>
        /// Builds the WHERE clause from at most two of the filter object's properties: the first
        /// one with Operator1, and, when there are more than two properties and a Condition other
        /// than contains, the last one joined by AND or OR with Operator2. A null filter gives an
        /// empty string.
        /// </summary>
        private string SelectConditonQuery(object conditions)
        {
            StringBuilder conditionQuery = new StringBuilder();
            if (conditions != null)
            {
                Type valuesType = conditions.GetType();
                var properties = valuesType.GetProperties();
                int count = properties.Count();
                conditionQuery.Append(" WHERE ");
                // Operator1, Operator2 and Condition are found by name, ignoring case; they hold
                // helper values, not columns.
                var nextOperator =(properties != null ? properties.FirstOrDefault(x => x.Name.Equals("Operator1", StringComparison.OrdinalIgnoreCase)) : null);
                var _operand =(properties != null ? properties.FirstOrDefault(x => x.Name.Equals("Operator2",StringComparison.OrdinalIgnoreCase)) : null);
                var next_Condition=(properties != null ? properties.FirstOrDefault(x => x.Name.Equals("Condition", StringComparison.OrdinalIgnoreCase)) : null);
                string query = string.Empty;
                if (next_Condition != null) 
                {
                    query = GetCondition(next_Condition.GetValue(conditions).ToString());

                }

                if (count >= 1)
                {
                    PropertyInfo firstProperty = properties[0];
                    // The first property is filtered unless it is one of the three helper words.
                    if (!(firstProperty.Name.Equals("Operator1", StringComparison.OrdinalIgnoreCase)
                        || firstProperty.Name.Equals("Condition", StringComparison.OrdinalIgnoreCase)
                        || firstProperty.Name.Equals("Operator2", StringComparison.OrdinalIgnoreCase)))
                    {
                        // GetCondition returns CONTAINS in capitals; the case-insensitive test
                        // still matches, giving CONTAINS([Name],@ds_Name), SQL Server's full-text
                        // predicate.
                        if (query.Equals("contains", StringComparison.OrdinalIgnoreCase))
                        {
                            conditionQuery.Append(" CONTAINS( ");
                            conditionQuery.Append(QuoteIdentifier(firstProperty.Name) + "," + "@ds_" + firstProperty.Name +")");
                        }
                        else
                        {
                            // Operator1 must exist here, or GetValue is called on null and throws
                            // NullReferenceException.
                            conditionQuery.Append(QuoteIdentifier(firstProperty.Name) + GetOperator(nextOperator.GetValue(conditions).ToString()) + "@ds_" + firstProperty.Name);
                        }                       
                    }
                   

                }

                // Example: properties Name, Operator1 "=", Condition "or", Operator2 ">", Age, in
                // that order, give WHERE [Name]=@ds_Name OR [Age]>@ds_Age; properties between the
                // first and the last are never filtered on.
                if (count > 2)
                {
                    PropertyInfo lastProperty = properties.LastOrDefault();
                    // Without a Condition property query is empty and the last property is not
                    // used, so only the first filter applies.
                    if (!string.IsNullOrEmpty(query))
                    {
                        if (!(lastProperty.Name.Equals("Operator1", StringComparison.OrdinalIgnoreCase)
                        || lastProperty.Name.Equals("Condition", StringComparison.OrdinalIgnoreCase)
                        || lastProperty.Name.Equals("Operator2", StringComparison.OrdinalIgnoreCase)))
                        {
                            if (!(query.Equals("contains", StringComparison.OrdinalIgnoreCase)))
                            {
                                conditionQuery.Append(" " + query + " ");
                                conditionQuery.Append(QuoteIdentifier(lastProperty.Name) + GetOperator(_operand.GetValue(conditions).ToString()) + "@ds_" + lastProperty.Name);
                            }
                             
                        }
                        
                    }


                }
            }

            return conditionQuery.ToString();
        }

        /// <summary>
        /// Guesses a type from text in this order: whole number, decimal, date, and otherwise
        /// string. "42" becomes int, a whole number too big for int becomes long, "4.2" becomes
        /// decimal, and "" or null becomes string.
        /// </summary>
        private Type ConvertToType(string type)
        {
            // Decimal and date parsing use the current culture, so the same text can get a
            // different type under other culture settings.
            if (!string.IsNullOrEmpty(type)) 
            {
                bool intParam = long.TryParse(type, out long returedInt);
                if (intParam)
                {
                    // long is tried first so a whole number is never typed decimal; 3000000000 is
                    // beyond int and becomes long.
                    return returedInt is >= int.MinValue and <= int.MaxValue ? typeof(int) : typeof(long);
                }

                bool decimalPam = decimal.TryParse(type, out decimal returnDecimal);
                if (decimalPam)
                {
                    return typeof(decimal);
                }
                bool dateParam = DateTime.TryParse(type, out DateTime returnDate);
                if (dateParam)
                {
                    return typeof(DateTime);
                }

            }
           

            // A quoted JSON string such as "42", quotes included, fails every parse and lands
            // here, so ReadValue removes the quotes and returns the string 42 rather than a
            // number.
            return typeof(string);
        }

        /// <summary>
        /// The decrypted text is the JSON that EncryptObject wrote: a JSON string is read back as the
        /// string it holds, other text as the type picked for it.
        /// </summary>
        private static object ReadValue(string text, Type type)
        {
            if (type != typeof(string))
            {
                // For example, the text 42 with type int gives the boxed int 42.
                return Convert.ChangeType(text, type);
            }
            return text.StartsWith("\"") ? System.Text.Json.JsonSerializer.Deserialize<string>(text) : text;
        }

        /// <summary>
        /// Chooses the change from the keyword QueryEngine.GetMiddleKeyword returns for the modify
        /// and from markers: primary changes the key, unique rebuilds a unique constraint, and any
        /// other result updates rows.
        /// </summary>
        private Task ExecuteModify(string TableName,string jsonString,string query) 
        {
            string modify = QueryEngine.GetMiddleKeyword(query, "modify", "from");
            switch (modify)
            {
                case "primary":
                    ModifyPrimaryKey(TableName, jsonString).Wait();
                    break;
                case "unique":
                    ModifyUnique(TableName, jsonString).Wait();
                    break;
                default:
                    Modify(TableName, jsonString).Wait();
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// column adds a column, unique adds a unique constraint, and any other result creates the
        /// table and inserts a row through Add.
        /// </summary>
        private Task ExecuteAdd(string TableName, string jsonString, string query)
        {
            string add = QueryEngine.GetMiddleKeyword(query, "add", "into");
            switch (add)
            {
                case "column":
                    AddColumn(TableName, jsonString).Wait();
                    break;
                case "unique":
                    AddUnique(TableName, jsonString).Wait();
                    break;
                default:
                    Add(TableName, jsonString).Wait();
                    break;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any keyword other than column or unique drops the whole table, and jsonString is not
        /// used in that case.
        /// </summary>
        private Task ExecuteDrop(string TableName, string jsonString, string query)
        {
            string drop = QueryEngine.GetMiddleKeyword(query, "drop", "from");
            switch (drop)
            {
                case "column":
                    DropColumn(TableName, jsonString).Wait();
                    break;
                case "unique":
                    DropUnique(TableName, jsonString).Wait();
                    break;

                default:                  
                   
                        Drop(TableName).Wait();
                 
                    break;
            }
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>
        /// Runs a text command that changes data or schema: the keyword picks the branch, QueryJson
        /// turns the query and values into JSON, and the table name is read after into for add and
        /// after from otherwise. Any other keyword does nothing and returns a finished task.
        /// </summary>
        public Task ExecuteQuery(string query, IEnumerable<object> values)
        {
            var queryKeyWord = queryEngine.DetectQueryKeyword(query);
            var jsonString = queryEngine.QueryJson(query, values).Result;
            string TableName=string.Empty;
            switch (queryKeyWord)
            {
                case "add":
                    TableName = queryEngine.GetTableName(query, "into");
                    ExecuteAdd(TableName, jsonString, query).Wait();
                    break;
                case "modify":
                    TableName = queryEngine.GetTableName(query, "from");
                    ExecuteModify(TableName, jsonString, query).Wait();
                    break;
                case "delete":
                    TableName = queryEngine.GetTableName(query, "from");
                    Delete(TableName, jsonString).Wait();
                    break;
                case "drop":
                    // Contains is case-sensitive: a drop command with no lower-case from takes the
                    // table name after drop.
                    TableName = !query.Contains("from") ? queryEngine.GetTableName(query, "drop") : queryEngine.GetTableName(query, "from");
                    ExecuteDrop(TableName, jsonString, query).Wait();
                    break;

            }
            return Task.CompletedTask;

        }

        /// <summary>
        /// Only select is handled; another keyword, or text between select and from that is neither
        /// all nor a whole number, gives a null result.
        /// </summary>
        public Task<IEnumerable<object>> ExecuteQueryReader(string query, IEnumerable<object> values)
        {   
            var queryKeywrd = queryEngine.DetectQueryKeyword(query);
            var jsonString = queryEngine.QueryJson(query, values).Result;
            string TableName = string.Empty;
            IEnumerable<object> objectEnumerator=null;
            switch (queryKeywrd)
            {
                case "select":
                    TableName = queryEngine.GetTableName(query, "from");
                   // The text ExtractString returns between select and from sets the row count:
                   // all reads every row, 5 reads TOP 5, and 0 also reads every row because
                   // ExecuteReader treats count 0 as no limit.
                   var topCount= queryEngine.ExtractString(query, "select", "from").Trim();
                    if (topCount.Equals("all",StringComparison.OrdinalIgnoreCase)) 
                    {
                        // An empty jsonString means no filter; otherwise it becomes the filter
                        // object for SelectConditonQuery.
                        if (string.IsNullOrEmpty(jsonString))
                        {
                            objectEnumerator = GetObject(TableName).Result;
                        }
                        else
                        {
                            objectEnumerator = GetObject(TableName, jsonString).Result;
                        }
                    }
                    else if(int.TryParse(topCount,out int count))
                    {
                        if (string.IsNullOrEmpty(jsonString))
                        {
                            objectEnumerator = GetObject(TableName, count: count).Result;
                        }
                        else
                        {
                            objectEnumerator = GetObject(TableName, jsonString,count).Result;
                        }

                    }
                   
                    break;
            }

            return Task.FromResult(objectEnumerator);
        }




    }
}
