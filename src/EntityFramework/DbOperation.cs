using System;
using System.Linq;
using System.Text;
using System.Reflection;
using Microsoft.Data.SqlClient;
using PelvoNia.Extension;

namespace PelvoNia.EntityFramework
{
    /// <summary>
    /// Defines the <see cref="DbOperation" />
    /// </summary>
    public class DbOperation
    {
        /// <summary>
        /// Gets the SecurityUtilities
        /// </summary>
        private SecurityUtilities _securityUtilities;

        /// <summary>
        /// Gets the SecurityUtilities
        /// </summary>
        public SecurityUtilities SecurityUtilities { get => _securityUtilities; }

        /// <summary>
        /// defines the static method <see cref="GetSecurityUtilities"/>
        /// </summary>
        /// <returns>The <see cref="SecurityUtilities"/></returns>
        public static SecurityUtilities GetSecurityUtilities()
        {
            return new SecurityUtilities(Assembly.GetEntryAssembly().FullName, Assembly.GetEntryAssembly().FullName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbOperation"/> class.
        /// </summary>
        public DbOperation()
        {
            // The entry assembly's full name is passed as both arguments.
            // Assembly.GetEntryAssembly can return null in some hosts, and this line then throws.
            _securityUtilities = new SecurityUtilities(Assembly.GetEntryAssembly().FullName, Assembly.GetEntryAssembly().FullName);
        }

        /// <summary>
        /// defines the <see cref="CreateTableSql"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <param name="_Object">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string CreateTableSql(string tableName, object _Object)
        {
            StringBuilder sb = new StringBuilder();
            // The table name goes through the RemoveCharacter and RemoveSymbol extensions before
            // it is concatenated into the statement text. Every public builder here does the same.
            tableName = tableName.RemoveCharacter().RemoveSymbol();
            // The IF NOT EXISTS guard makes a repeated call a no-op once a sysobjects entry with
            // this name exists.
            sb.AppendLine("IF NOT EXISTS (SELECT NAME FROM SYSOBJECTS WHERE NAME='" + tableName + "') CREATE TABLE  " + tableName + " (");
            // ID is declared here because ObjectToSqlString always adds PRIMARY KEY (ID).
            sb.AppendLine("ID" + " INT NOT NULL ,");
            sb.AppendLine(ObjectToSqlString(_Object, tableName));
            sb.Append(");");
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="InsertTableColumn"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <param name="Value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string InsertTableColumn(string tableName, object Value)
        {
            StringBuilder sb = new StringBuilder();
            tableName = tableName.RemoveCharacter().RemoveSymbol();
            sb.AppendLine("INSERT INTO   " + tableName + " (");
            sb.AppendLine("ID" + " ,");
            sb.AppendLine(InsertPropertName(Value));
            sb.AppendLine(")");
            sb.AppendLine("SELECT");
            // The ID value is one more than the highest ID in the table, 1 for an empty table.
            sb.AppendLine("COALESCE(MAX(ID), 0) + 1,");
            sb.AppendLine(InsertPropertName(Value, "@ds_"));
            sb.AppendLine("FROM " + tableName + ";");
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="DropTableSql"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string DropTableSql(string tableName)
        {
            StringBuilder sb = new StringBuilder();
            tableName = tableName.RemoveCharacter().RemoveSymbol();
            sb.AppendLine("DROP TABLE  " + tableName);
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="DeleteTableCoumnSql"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string DeleteTableCoumnSql(string tableName, object value)
        {
            StringBuilder sb = new StringBuilder();
            tableName = tableName.RemoveCharacter().RemoveSymbol();
            // The same rule as in UpdateTableSql applies: the first reflected property is the key,
            // Operator1 is required, and Condition with Operator2 adds a second test on the last
            // property.
            sb.AppendLine("DELETE FROM  " + tableName + " WHERE " + GetFirstPropertiesName(value) + GetObjectOperator(value) + "@ds_" + GetFirstPropertiesName(value) + GetLastProperties(value));
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="UpdateTableSql"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string UpdateTableSql(string tableName, object value)
        {
            StringBuilder sb = new StringBuilder();
            tableName = tableName.RemoveCharacter().RemoveSymbol();
            sb.AppendLine("UPDATE  " + tableName + "  SET  ");
            sb.AppendLine(SetSqlValue(value));
            // The WHERE clause compares the first property with the Operator1 operator against
            // @ds_<first property>. GetLastProperties then appends the second comparison, or
            // nothing when the object has no Condition property.
            sb.AppendLine("  WHERE " + GetFirstPropertiesName(value) + GetObjectOperator(value) + "@ds_" + GetFirstPropertiesName(value) + GetLastProperties(value));
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="AlterTable"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <param name="value">The <see cref="object"/></param>
        /// <param name="type">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string AlterTable(string tableName, object value, string type)
        {
            StringBuilder sb = new StringBuilder();
            tableName = tableName.RemoveCharacter().RemoveSymbol();
            sb.Append("ALTER TABLE " + tableName + " ");
            // The match is case-sensitive, and "addColumn" is the only camel-cased key. Any other
            // value returns just "ALTER TABLE name ".
            switch (type)
            {
                case "dropprimarykey":
                    sb.Append(dropPrimaryKeyQuery(tableName));
                    break;
                case "addprimarykey":
                    sb.Append(addPrimaryKeyQuery(value, tableName));
                    break;
                case "addunique":
                    sb.Append(addUniqueQuery(value, tableName));
                    break;
                case "dropunique":
                    sb.Append(dropUniqueQuery(tableName));
                    break;
                case "addColumn":
                    sb.Append(addColumnQuery(value));
                    break;
                case "dropcolumn":
                    sb.Append(dropColumnQuery(value));
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="addPrimaryKeyQuery"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string addPrimaryKeyQuery(object value, string tableName)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            // This matches "PK_" anywhere in the name, and Replace removes every occurrence of it
            // to get the column name. Only the first matching property is used. With none, the
            // statement ends at "ALTER TABLE name ".
            PropertyInfo propertyInfo = type.GetProperties().FirstOrDefault(x => x.Name.Contains("PK_"));
            if (propertyInfo != null)
            {
                string property = propertyInfo.Name.Replace("PK_", "").Trim();
                sb.Append(" ADD CONSTRAINT PK_" + tableName + "  PRIMARY KEY (" + property + ")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="dropPrimaryKeyQuery"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string dropPrimaryKeyQuery(string tableName)
        {
            StringBuilder sb = new StringBuilder();
            // The name PK_<table> matches the constraint created by CreateTableSql and
            // addPrimaryKeyQuery.
            sb.Append(" DROP CONSTRAINT PK_" + tableName);
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="addUniqueQuery"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string addUniqueQuery(object value, string tableName)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            // This follows the same rules as the primary key case, with "UQ_" as the marker. The
            // constraint is named UQ_<table>, so each table holds one such constraint at a time.
            PropertyInfo propertyInfo = type.GetProperties().FirstOrDefault(x => x.Name.Contains("UQ_"));
            if (propertyInfo != null)
            {
                string property = propertyInfo.Name.Replace("UQ_", "").Trim();
                sb.Append(" ADD CONSTRAINT UQ_" + tableName + "  UNIQUE (" + property + ")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="dropUniqueQuery"/>
        /// </summary>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string dropUniqueQuery(string tableName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" DROP CONSTRAINT UQ_" + tableName);
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="addColumnQuery"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string addColumnQuery(object value)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            // The first reflected property is the column, and it is always added as NVARCHAR(MAX)
            // whatever its CLR type.
            PropertyInfo propertyInfo = type.GetProperties().FirstOrDefault();
            if (propertyInfo != null)
            {
                sb.Append(" ADD  " + propertyInfo.Name + " NVARCHAR(MAX)");
            }
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="dropColumnQuery"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string dropColumnQuery(object value)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            // The first reflected property names the column to drop.
            PropertyInfo propertyInfo = type.GetProperties().FirstOrDefault();
            if (propertyInfo != null)
            {
                sb.Append(" DROP COLUMN  " + propertyInfo.Name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="GetObjectOperator"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string GetObjectOperator(object value)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] propertyInfos = type.GetProperties();
            PropertyInfo propertyInfo = propertyInfos?.FirstOrDefault(x => x.Name.Equals("Operator1", StringComparison.OrdinalIgnoreCase));
            // The object must have an Operator1 property, matched case-insensitively, with a
            // non-null value. Otherwise propertyInfo or its value is null and this line throws.
            return GetOperator(propertyInfo.GetValue(value).ToString());
        }

        /// <summary>
        /// defines the <see cref="GetFirstPropertiesName"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string GetFirstPropertiesName(object value)
        {
            Type type = value.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();
            var property = propertyInfos?.FirstOrDefault();
            return property.Name;
        }

        /// <summary>
        /// defines the <see cref="GetOperator"/>
        /// </summary>
        /// <param name="operand">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string GetOperator(string operand)
        {
            string operatorName = string.Empty;
            switch (operand)
            {
                case "=":
                    operatorName = "=";
                    break;
                case ">":
                    operatorName = ">";
                    break;
                case "<":
                    operatorName = "<";
                    break;
                case "!=":
                    operatorName = "!=";
                    break;
                // Any operand outside =, >, < and != falls back to "=".
                default:
                    operatorName = "=";
                    break;
            }
            return operatorName;
        }

        /// <summary>
        /// defines the <see cref="GetCondition"/>
        /// </summary>
        /// <param name="condition">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string GetCondition(string condition)
        {
            var conditionsValue = "AND";
            // Every value other than "or", in any case, yields AND.
            if (condition.Equals("or", StringComparison.OrdinalIgnoreCase))
            {
                conditionsValue = "OR";
            }
            return conditionsValue;
        }

        /// <summary>
        /// defines the <see cref="GetLastProperties"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string GetLastProperties(object value)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] propertyInfos = type.GetProperties();
            PropertyInfo propertyCondition = propertyInfos?.FirstOrDefault(x => x.Name.Equals("Condition", StringComparison.OrdinalIgnoreCase));
            PropertyInfo propertyOperator2 = propertyInfos?.FirstOrDefault(x => x.Name.Equals("Operator2", StringComparison.OrdinalIgnoreCase));
            sb.Append("");
            if (propertyCondition != null)
            {
                var conditionsValue = GetCondition(propertyCondition.GetValue(value).ToString());
                // Once Condition is present, Operator2 must exist and hold a non-null value. The
                // second column is the last reflected property, including a property that may
                // itself be Operator2 or Condition.
                sb.Append(" " + conditionsValue + " " + propertyInfos.LastOrDefault().Name + GetOperator(propertyOperator2.GetValue(value).ToString()) + "@ds_" + propertyInfos.LastOrDefault().Name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="SetSqlProperty"/>
        /// </summary>
        /// <param name="propertyInfos">The <see cref="PropertyInfo[]"/></param>
        /// <param name="length">The <see cref="int"/></param>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string SetSqlProperty(PropertyInfo[] propertyInfos, int length, object value)
        {
            StringBuilder sb = new StringBuilder();
            // The loop starts at 1 because the first property is the WHERE key in UpdateTableSql.
            // Callers pass a length that can stop before the last property.
            for (int i = 1; i < length; i++)
            {
                switch (propertyInfos[i].Name.ToLower())
                {
                    case "condition":
                    case "operator1":
                    case "operator2":
                    case "foreigntable":
                        continue;
                }
                if (propertyInfos[i].Name.Contains("ForeignKey", StringComparison.OrdinalIgnoreCase))
                {
                    string foreignTableName = GetPropertyValueByName("ForeignTable", value).ToString().RemoveCharacter().RemoveSymbol();
                    // A ForeignKey property sets the <ForeignTable>ID column and is bound to
                    // @ds_<ForeignTable>ID, as InsertPropertName names both.
                    sb.Append(foreignTableName + "ID" + "=@ds_" + foreignTableName + "ID" + ",");
                    continue;
                }
                sb.Append(propertyInfos[i].Name + "=@ds_" + propertyInfos[i].Name + ",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// defines the <see cref="SetSqlValue"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string SetSqlValue(object value)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            // A property named exactly "ID", with that case, is dropped unless it is the first
            // property, which SetSqlProperty skips as the WHERE key.
            PropertyInfo[] propertyInfos = type.GetProperties().Where((x, i) => i == 0 || x.Name != "ID").ToArray();
            var conditionProperty = propertyInfos.FirstOrDefault(x => x.Name.Equals("Condition", StringComparison.OrdinalIgnoreCase));
            if (conditionProperty == null)
            {
                sb.Append(SetSqlProperty(propertyInfos, propertyInfos.Count(), value));
            }
            else
            {
                // When a Condition property exists, the last property is left out of SET because
                // GetLastProperties uses it in the WHERE clause as the second compared column.
                sb.Append(SetSqlProperty(propertyInfos, propertyInfos.Count() - 1, value));
            }
            // This trims the trailing comma left by the last SET item. The result is empty when no
            // assignable property remains.
            return sb.ToString().TrimEnd(',');
        }

        /// <summary>
        /// defines the <see cref="InsertPropertName"/>
        /// </summary>
        /// <param name="value">The <see cref="object"/></param>
        /// <param name="symbol">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string InsertPropertName(object value, string symbol = null)
        {
            Type type = value.GetType();
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] propertyInfos = type.GetProperties();
            for (int i = 0; i < propertyInfos.Length; i++)
            {
                switch (propertyInfos[i].Name.ToLower())
                {
                    case "condition":
                    case "operator1":
                    case "operator2":
                    case "foreigntable":
                        continue;
                }
                if (propertyInfos[i].Name.Contains("ForeignKey", StringComparison.OrdinalIgnoreCase))
                {
                    string foreignTableName = GetPropertyValueByName("ForeignTable", value).ToString().RemoveCharacter().RemoveSymbol();
                    // For a ForeignKey property, both the column and the parameter are named after
                    // the ForeignTable value plus "ID", not after the property. The object must
                    // therefore carry a non-null ForeignTable value.
                    sb.Append(!string.IsNullOrEmpty(symbol) ? symbol + foreignTableName + "ID" + "," : foreignTableName + "ID" + ",");
                    continue;
                }
                // With no symbol this builds the column list, and with "@ds_" it builds the
                // matching parameter list. Both calls walk the same properties in the same order,
                // so columns and values line up.
                sb.Append(!string.IsNullOrEmpty(symbol) ? symbol + propertyInfos[i].Name + "," : propertyInfos[i].Name + ",");
            }
            return sb.ToString().TrimEnd(',');
        }

        /// <summary>
        /// defines the <see cref="DatabaseDataType"/>
        /// </summary>
        /// <param name="type">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string DatabaseDataType(string type)
        {
            // The key is the CLR Type.Name. Int64 maps to DECIMAL, and an unlisted type returns
            // null.
            switch (type)
            {
                case "String":
                    return "NVARCHAR(max)";
                case "DateTime":
                    return "DATETIME";
                case "Int32":
                    return "INT";
                case "Int64":
                    return "DECIMAL";
                case "Date":
                    return "DATE";
            }

            return default;
        }

        /// <summary>
        /// defines the <see cref="GetPropertyValueByName"/>
        /// </summary>
        /// <param name="propertyName">The <see cref="string"/></param>
        /// <param name="ParentClass">The <see cref="object"/></param>
        /// <returns>The <see cref="object"/></returns>
        public object GetPropertyValueByName(string propertyName, object ParentClass)
        {
            Type type = ParentClass.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties();
            object obj = null;
            foreach (var prop in propertyInfos)
            {
                if (prop.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    // The loop does not stop at a match, so the last case-insensitive match wins.
                    // The result is null when no property matches.
                    obj = prop.GetValue(ParentClass);
                }
            }
            return obj;
        }

        /// <summary>
        /// defines the <see cref="ObjectToSqlString"/>
        /// </summary>
        /// <param name="jsonObject">The <see cref="object"/></param>
        /// <param name="tableName">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        private string ObjectToSqlString(object jsonObject, string tableName)
        {
            Type type = jsonObject.GetType();
            StringBuilder sb = new StringBuilder();
            PropertyInfo[] propertyInfos = type.GetProperties();
            // The ?. lets objects without a ForeignTable property pass with a null name. Line 517
            // then skips the foreign key constraint.
            string foreignTableName = GetPropertyValueByName("ForeignTable", jsonObject)?.ToString().RemoveCharacter().RemoveSymbol();
            foreach (var propertyInfo in propertyInfos)
            {
                switch (propertyInfo.Name.ToLower())
                {
                    case "condition":
                    case "operator1":
                    case "operator2":
                    case "foreigntable":
                        continue;
                }
                if (propertyInfo.Name.Contains("ForeignKey", StringComparison.OrdinalIgnoreCase))
                {
                    // An INT column results only when the property is named ForeignKeyID and its
                    // value parses as a long. For example, ForeignKeyID = 5 with ForeignTable
                    // "Dept" gives "DeptID INT NOT NULL". Any other ForeignKey property becomes
                    // NVARCHAR(300), and a null value throws here.
                    if (long.TryParse(propertyInfo.GetValue(jsonObject).ToString(), out _) && propertyInfo.Name.Replace("ForeignKey", "").Trim() == "ID")
                    {
                        sb.Append(foreignTableName + "ID" + " INT NOT NULL ,");
                        continue;
                    }
                    sb.Append(foreignTableName + "ID" + "  NVARCHAR(300)  NOT NULL ,");
                    continue;
                }
                // Every ordinary property becomes NVARCHAR(max) NOT NULL, regardless of its CLR
                // type.
                sb.Append(propertyInfo.Name + "  NVARCHAR(max) NOT NULL ,");
            }
            // Only the first ForeignKey property gets a constraint, and only when a ForeignTable
            // value is present.
            var checkForKey = propertyInfos.FirstOrDefault(x => x.Name.Contains("ForeignKey", StringComparison.OrdinalIgnoreCase));
            // The constraint is named PK_<table>, which is the name dropPrimaryKeyQuery later
            // drops.
            sb.AppendLine("CONSTRAINT PK_" + tableName + " PRIMARY KEY (ID)");
            if (foreignTableName != null && checkForKey != null)
            {
                sb.Append(" , ");
                string foreignKeyName = checkForKey.Name.Replace("ForeignKey", "").Trim();
                // The referenced column is the property name without "ForeignKey". ForeignKeyID
                // with ForeignTable "Dept" gives FK_Dept_ID, FOREIGN KEY (DeptID) REFERENCES Dept
                // (ID).
                sb.AppendLine("CONSTRAINT FK_" + foreignTableName + "_" + foreignKeyName + "  FOREIGN KEY  (" + foreignTableName + "ID" + ")  REFERENCES  " + foreignTableName + " (" + foreignKeyName + ")");
            }
            return sb.ToString().TrimEnd(',');
        }
    }
}
