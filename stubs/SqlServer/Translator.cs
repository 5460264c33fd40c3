// Part of the stand-in SQL Server (see Program.cs): rewrites the SQL Server forms that PelvoNia's DbOperation and
// DbContext, and SqlClient's GetSchema("ForeignKeys") query, send into MariaDB's dialect. Nothing else is rewritten.
using System.Text.RegularExpressions;

namespace PelvoNia.Stubs.SqlServer;

public static class Translator
{
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    // SQL Server's TABLE_CONSTRAINTS view, as MariaDB's view of the current database gives it.
    private const string TableConstraints = "(SELECT CONSTRAINT_SCHEMA AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, CONSTRAINT_NAME, "
        + "TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_TYPE, 'NO' AS IS_DEFERRABLE, 'NO' AS INITIALLY_DEFERRED "
        + "FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE()) AS TABLE_CONSTRAINTS";

    public static string ToMariaDb(string sql)
    {
        sql = sql.Trim().TrimEnd(';').Trim();
        // IF NOT EXISTS (SELECT NAME FROM SYSOBJECTS WHERE NAME='T') CREATE TABLE T (...)
        sql = Regex.Replace(sql, @"IF\s+NOT\s+EXISTS\s*\(\s*SELECT\s+NAME\s+FROM\s+SYSOBJECTS\s+WHERE\s+NAME\s*=\s*'[^']*'\s*\)\s*CREATE\s+TABLE", "CREATE TABLE IF NOT EXISTS", Options);
        sql = Regex.Replace(sql, @"NVARCHAR\s*\(\s*MAX\s*\)", "LONGTEXT", Options);
        sql = Regex.Replace(sql, @"\[([^\]]*)\]", "`$1`");
        sql = Regex.Replace(sql, @"^SELECT\s+TOP\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1", Options);
        sql = Regex.Replace(sql, @"\bALTER\s+COLUMN\b", "MODIFY COLUMN", Options);
        // Constraints named as DbOperation names them: PK_<table> is MariaDB's PRIMARY key, UQ_<table> an index.
        sql = Regex.Replace(sql, @"\bDROP\s+CONSTRAINT\s+PK_\w+", "DROP PRIMARY KEY", Options);
        sql = Regex.Replace(sql, @"\bDROP\s+CONSTRAINT\s+(UQ_\w+)", "DROP INDEX $1", Options);
        sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLE_CONSTRAINTS\b", TableConstraints, Options);
        sql = Regex.Replace(sql, @"\bdb_name\s*\(\s*\)", "DATABASE()", Options);
        sql = Regex.Replace(sql, @"\bschema_name\s*\(\s*\)", "'dbo'", Options);
        return sql;
    }
}
