/*
 * Exercises the JSON-driven table store end to end. Each database test first rebuilds its own
 * empty database through Fresh, then drives DbContext with JSON strings, raw SQL or text commands.
 * It checks the results through the JSON or dynamic objects DbContext returns, or by querying
 * information_schema directly with Scalar. Async calls are blocked on with Wait or Result, so a
 * failed statement surfaces as an AggregateException or a faulted task. The last two tests need no
 * database: they check how QueryEngine turns text commands into the filter JSON, and how DataSet
 * and ClassBuilder turn JSON into typed objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using PelvoNia.EntityFramework;
using PelvoNia.Extension;
using Xunit;

namespace PelvoNia.Tests
{
    /// <summary>
    /// Runs against stubs/SqlServer and MariaDB, which tests/run.sh starts; PELVONIA_SQLSERVER is the connection
    /// string without a database.
    /// </summary>
    public class TableStoreTests
    {
        /// <summary>
        /// Appends the database name to the server-level connection string from the environment; an
        /// unset variable fails the test at once with a message naming the script that sets it.
        /// </summary>
        private static string Connection(string database) =>
            (Environment.GetEnvironmentVariable("PELVONIA_SQLSERVER") ?? throw new InvalidOperationException("PELVONIA_SQLSERVER is not set: run tests/run.sh")) + ";Database=" + database;

        /// <summary>
        /// Uses its own connection, separate from the DbContext under test, and returns the raw
        /// scalar, so COUNT(*) results compare against long values such as 0L and 1L.
        /// </summary>
        private static object Scalar(string database, string sql)
        {
            using var connection = new SqlConnection(Connection(database));
            connection.Open();
            return new SqlCommand(sql, connection).ExecuteScalar();
        }

        /// <summary>
        /// Drops and recreates the database through a connection to the server's mysql system
        /// database, so every run starts from an empty schema whatever an earlier run left; the
        /// returned DbContext is bound to the new database.
        /// </summary>
        private static DbContext Fresh(string database)
        {
            // The admin connection is disposed before the DbContext is created, so it is not held
            // open during the test.
            using (var connection = new SqlConnection(Connection("mysql")))
            {
                connection.Open();
                new SqlCommand($"DROP DATABASE IF EXISTS {database}; CREATE DATABASE {database}", connection).ExecuteNonQuery();
            }
            return new DbContext(Connection(database));
        }

        [Fact]
        public void RowsAreAddedReadModifiedAndDeleted()
        {
            var db = Fresh("people_rows");
            // People does not exist yet in the fresh database; the checks below expect it to be
            // created with an ID column ahead of the given keys, numbered 1 and 2 in insert order.
            db.Add("People", "{\"Name\":\"Ann\",\"Age\":\"30\"}").Wait();
            db.Add("People", "{\"Name\":\"Bob\",\"Age\":\"40\"}").Wait();

            var all = JArray.Parse(db.Get("People").Result);
            Assert.Equal(new[] { "Ann", "Bob" }, all.Select(x => (string)x["Name"]));
            // Ages were sent as JSON strings and come back as strings, while Pages further down is
            // sent as a number and read back as an int.
            Assert.Equal(new[] { "30", "40" }, all.Select(x => (string)x["Age"]));
            Assert.Equal(new[] { 1, 2 }, all.Select(x => (int)x["ID"]));
            // A filter gives the column with its value and the comparison in Operator1; Name = Bob
            // matches one row, and Single throws on zero or several.
            Assert.Equal("Bob", (string)JArray.Parse(db.Get("People", "{\"Name\":\"Bob\",\"Operator1\":\"=\"}").Result).Single()["Name"]);
            // A null filter with a third argument of 1 returns one of the two rows.
            Assert.Single(JArray.Parse(db.Get("People", null, 1).Result));
            // GetObject builds objects at run time, read here through dynamic; their properties
            // follow column order ID, Name, Age, as the Assert.All check shows.
            dynamic ann = db.GetObject("People", "{\"Name\":\"Ann\",\"Operator1\":\"=\"}").Result.Single();
            Assert.Equal("30", ann.Age);
            // Name != Ann with 5 still yields only Bob, so that argument caps the row count and
            // does not require it.
            Assert.Equal("Bob", ((dynamic)db.GetObject("People", "{\"Name\":\"Ann\",\"Operator1\":\"!=\"}", 5).Result.Single()).Name);
            Assert.All(db.GetObject("People").Result, x => Assert.Equal(new[] { "ID", "Name", "Age" }, x.GetType().GetProperties().Select(p => p.Name)));

            // Keys up to Operator1 form the filter and keys after it are the new values: Name =
            // Ann selects the row and Age becomes 31.
            db.Modify("People", "{\"Name\":\"Ann\",\"Operator1\":\"=\",\"Age\":\"31\"}").Wait();
            Assert.Equal("31", (string)JArray.Parse(db.Get("People", "{\"Name\":\"Ann\",\"Operator1\":\"=\"}").Result).Single()["Age"]);
            // ID comes before the filter column here; the next read expects row 2 (Bob) to be
            // renamed Bo with Age still 40.
            db.Modify("People", "{\"ID\":2,\"Name\":\"Bo\",\"Operator1\":\"=\"}").Wait();
            // Condition and Operator2 with no second column are accepted, and the match rests on
            // Name alone.
            Assert.Equal("40", (string)JArray.Parse(db.Get("People", "{\"Name\":\"Bo\",\"Operator1\":\"=\",\"Condition\":\"and\",\"Operator2\":\"=\"}").Result).Single()["Age"]);
            // ID 2 and Age follow the filter; Bo's Age is expected to become 41.
            db.Modify("People", "{\"Name\":\"Bo\",\"Operator1\":\"=\",\"ID\":2,\"Age\":\"41\"}").Wait();
            Assert.Equal("41", (string)JArray.Parse(db.Get("People", "{\"Name\":\"Bo\",\"Operator1\":\"=\"}").Result).Single()["Age"]);
            // Delete takes the same filter form; afterwards only Ann is left.
            db.Delete("People", "{\"Name\":\"Bo\",\"Operator1\":\"=\"}").Wait();
            Assert.Equal("Ann", (string)JArray.Parse(db.Get("People").Result).Single()["Name"]);

            // The title holds an apostrophe, an ampersand and a non-ASCII letter, checking that it
            // round-trips unchanged through Add, Get and an equality filter.
            db.Add("Books", "{\"Title\":\"Gravity's Rainbow & Café\",\"Pages\":776}").Wait();
            var book = JArray.Parse(db.Get("Books").Result).Single();
            Assert.Equal(("Gravity's Rainbow & Café", 776), ((string)book["Title"], (int)book["Pages"]));
            dynamic found = db.GetObject("Books", "{\"Title\":\"Gravity's Rainbow & Café\",\"Operator1\":\"=\"}").Result.Single();
            Assert.Equal(776, found.Pages);
            // 5000000000 exceeds Int32.MaxValue (2147483647), so the column must hold 64-bit
            // values; both the JSON and the dynamic read must give a long.
            db.Add("Sizes", "{\"File\":\"film.mkv\",\"Bytes\":5000000000}").Wait();
            Assert.Equal(5000000000L, (long)JArray.Parse(db.Get("Sizes").Result).Single()["Bytes"]);
            Assert.Equal(5000000000L, ((dynamic)db.GetObject("Sizes").Result.Single()).Bytes);

            // A value another program encrypted does not decrypt here; the stored text is kept.
            db.Add("Secrets", "{\"Name\":\"Zed\",\"Kind\":\"x\"}").Wait();
            // Encrypts with a SecurityUtilities built from another assembly identity, then
            // prefixes "data:" to the base64 ciphertext.
            var foreign = "data:" + Convert.ToBase64String(new SecurityUtilities("Other, Version=1.0.0.0", "Other, Version=1.0.0.0").EncryptObject("Zed"));
            using (var connection = new SqlConnection(Connection("people_rows")))
            {
                connection.Open();
                // The raw UPDATE bypasses DbContext, so the value is stored exactly as built; no
                // WHERE is needed because Secrets holds the single row Zed.
                var update = new SqlCommand("UPDATE Secrets SET Name = @name", connection);
                update.Parameters.AddWithValue("@name", foreign);
                update.ExecuteNonQuery();
            }
            Assert.Equal(foreign, (string)JArray.Parse(db.Get("Secrets").Result).Single()["Name"]);
            Assert.Equal(foreign, ((dynamic)db.GetObject("Secrets", "{\"Kind\":\"x\",\"Operator1\":\"=\"}").Result.Single()).Name);

            db.Drop("People").Wait();
            db.Drop("Books").Wait();
            db.Drop("Sizes").Wait();
            db.Drop("Secrets").Wait();
            // No tables remain in the schema, confirming each Drop removed its table.
            Assert.Equal(0L, Scalar("people_rows", "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'people_rows'"));
        }

        [Fact]
        public void ColumnsAndConstraintsChange()
        {
            var db = Fresh("people_schema");
            db.Add("People", "{\"Name\":\"Ann\",\"Age\":\"30\"}").Wait();
            // Returns People's columns comma-joined in table order, for example "ID,Name,Age".
            string Columns() => (string)Scalar("people_schema", "SELECT GROUP_CONCAT(COLUMN_NAME ORDER BY ORDINAL_POSITION) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'people_schema' AND TABLE_NAME = 'People'");
            // Returns the columns of the named constraint; under MariaDB, PRIMARY is the primary
            // key's constraint name.
            string Keys(string name) => (string)Scalar("people_schema", $"SELECT GROUP_CONCAT(COLUMN_NAME) FROM information_schema.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA = 'people_schema' AND TABLE_NAME = 'People' AND CONSTRAINT_NAME = '{name}'");

            // The JSON key names the column and the empty value carries no data; the new column is
            // appended after Age.
            db.AddColumn("People", "{\"City\":\"\"}").Wait();
            Assert.Equal("ID,Name,Age,City", Columns());
            db.DropColumn("People", "{\"City\":\"\"}").Wait();
            Assert.Equal("ID,Name,Age", Columns());

            // The UQ_ prefix marks the column Name; the check expects a constraint named UQ_People
            // over it.
            db.AddUnique("People", "{\"UQ_Name\":\"\"}").Wait();
            Assert.Equal("Name", Keys("UQ_People"));
            // Wait wraps the failure in an AggregateException; its inner SqlException carries the
            // server's duplicate-key text, because Ann already exists under the unique Name.
            var duplicate = Assert.Throws<AggregateException>(() => db.Add("People", "{\"Name\":\"Ann\",\"Age\":\"31\"}").Wait());
            Assert.Contains("Duplicate entry", Assert.IsType<SqlException>(duplicate.InnerException).Message);
            // The UQ_People columns are expected to change from Name to Age.
            db.ModifyUnique("People", "{\"UQ_Age\":\"\"}").Wait();
            Assert.Equal("Age", Keys("UQ_People"));
            db.DropUnique("People", "{\"UQ_Age\":\"\"}").Wait();
            // GROUP_CONCAT over no rows yields NULL, which ExecuteScalar returns as DBNull; as
            // string turns that into null.
            Assert.Null(Scalar("people_schema", "SELECT GROUP_CONCAT(CONSTRAINT_NAME) FROM information_schema.TABLE_CONSTRAINTS WHERE TABLE_NAME = 'People' AND CONSTRAINT_TYPE = 'UNIQUE'") as string);

            // A created table starts with ID as its primary key; ModifyPrimaryKey moves the key to
            // Name.
            Assert.Equal("ID", Keys("PRIMARY"));
            db.ModifyPrimaryKey("People", "{\"PK_Name\":\"\"}").Wait();
            Assert.Equal("Name", Keys("PRIMARY"));
        }

        [Fact]
        public void ForeignRowIsReadWithItsRow()
        {
            var db = Fresh("people_foreign");
            db.Add("Dept", "{\"Title\":\"Sales\",\"Floor\":3}").Wait();
            dynamic dept = db.GetObject("Dept").Result.Single();
            // Doubled braces are literal braces in the interpolated string; ForeignTable and
            // ForeignKeyID link the row to Dept and are expected to surface as a DeptID column
            // plus a nested Dept object.
            db.Add("Emp", $"{{\"Name\":\"Cid\",\"ForeignTable\":\"Dept\",\"ForeignKeyID\":\"{dept.ID}\"}}").Wait();
            db.Add("Emp", $"{{\"Name\":\"Dee\",\"ForeignTable\":\"Dept\",\"ForeignKeyID\":\"{dept.ID}\"}}").Wait();

            db.Add("Dept", "{\"Title\":\"Support\",\"Floor\":1}").Wait();
            // Support was added second, so it has ID 2; Dee is relinked to it.
            db.Modify("Emp", "{\"Name\":\"Dee\",\"Operator1\":\"=\",\"ForeignTable\":\"Dept\",\"ForeignKeyID\":\"2\"}").Wait();
            // Reads through a second DbContext with MultipleActiveResultSets switched off and
            // still expects the nested Dept; Replace leaves the string as it is if that setting is
            // absent.
            Assert.Equal("Support", ((dynamic)new DbContext(Connection("people_foreign").Replace("MultipleActiveResultSets=True", "MultipleActiveResultSets=False")).GetObject("Emp", "{\"Name\":\"Dee\",\"Operator1\":\"=\"}").Result.Single()).Dept.Title);
            // Relinks Dee to Sales, so both employees share Dept 1 for the checks below.
            db.Modify("Emp", "{\"Name\":\"Dee\",\"Operator1\":\"=\",\"ForeignTable\":\"Dept\",\"ForeignKeyID\":\"1\"}").Wait();
            var employees = JArray.Parse(db.Get("Emp").Result);
            Assert.Equal(new[] { "Cid", "Dee" }, employees.Select(x => (string)x["Name"]));
            // In the JSON, each foreign row is nested under a key named after its table.
            Assert.All(employees, x => Assert.Equal(("Sales", 3), ((string)x["Dept"]["Title"], (int)x["Dept"]["Floor"])));
            // ForeignTable and ForeignKeyID do not become properties; only DeptID and the nested
            // Dept follow Name.
            Assert.All(db.GetObject("Emp").Result, x => Assert.Equal(new[] { "ID", "Name", "DeptID", "Dept" }, x.GetType().GetProperties().Select(p => p.Name)));
            dynamic dee = db.GetObject("Emp", "{\"Name\":\"Dee\",\"Operator1\":\"=\"}").Result.Single();
            Assert.Equal("Sales", dee.Dept.Title);
        }

        [Fact]
        public void PlainStatementsRun()
        {
            var db = Fresh("people_plain");
            db.ExecuteNonQuery("CREATE TABLE Notes (ID INT NOT NULL PRIMARY KEY, Text NVARCHAR(max) NOT NULL)").Wait();
            // Parameters are named @ds_ plus each property of the anonymous object; ID is sent as
            // the text "7" into an INT column.
            db.ExecuteInsertNonQuery("INSERT INTO Notes (ID, Text) VALUES (@ds_ID, @ds_Text)", new { ID = "7", Text = "hello" }).Wait();
            db.ExecuteInsertNonQuery("INSERT INTO Notes (ID, Text) VALUES (@ds_ID, @ds_Text)", new { ID = "8", Text = "world" }).Wait();
            // Only task state is read, without waiting, so these calls are expected to complete
            // before returning; a malformed statement gives a faulted task instead of a thrown
            // exception.
            Assert.True(db.ExecuteScalar("SELECT COUNT(*) FROM Notes").IsCompletedSuccessfully);
            Assert.True(db.ExecuteNonQuery("SELEC nonsense").IsFaulted);

            // ExecuteReader takes a table name and a filter object in the Operator1 form; ID reads
            // back as the int 8.
            dynamic note = db.ExecuteReader("Notes", new { Text = "world", Operator1 = "=" }).Result.Single();
            Assert.Equal((8, "world"), (note.ID, note.Text));
            // An integer argument returns one of the two rows; with no argument, both are
            // returned.
            Assert.Single(db.ExecuteReader("Notes", 1).Result);
            Assert.Equal(2, db.ExecuteReader("Notes").Result.Count());
        }

        [Fact]
        public void TextCommandsRun()
        {
            var db = Fresh("people_text");
            // @1 and @2 take values from the array by position, counting from 1.
            db.ExecuteQuery("add Name=@1, Age=@2 into People", new object[] { "Ann", "30" }).Wait();
            db.ExecuteQuery("add Name=@1, Age=@2 into People", new object[] { "Bob", "40" }).Wait();
            db.ExecuteQuery("modify Age=@1 from People where Name=@2", new object[] { "31", "Ann" }).Wait();

            dynamic ann = db.ExecuteQueryReader("select 2 from People where Name=@1", new object[] { "Ann" }).Result.Single();
            Assert.Equal("31", ann.Age);
            // With no placeholders, a null value array is accepted.
            Assert.Equal(2, db.ExecuteQueryReader("select all from People", null).Result.Count());
            db.ExecuteQuery("delete from People where Name=@1", new object[] { "Bob" }).Wait();
            Assert.Single(db.ExecuteQueryReader("select all from People", null).Result);

            db.ExecuteQuery("add column(City) into People", null).Wait();
            Assert.Equal(1L, Scalar("people_text", "SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'people_text' AND COLUMN_NAME = 'City'"));
            db.ExecuteQuery("drop column(City) from People", null).Wait();
            Assert.Equal(0L, Scalar("people_text", "SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = 'people_text' AND COLUMN_NAME = 'City'"));
            db.ExecuteQuery("add unique(Name) into People", null).Wait();
            Assert.Equal(1L, Scalar("people_text", "SELECT COUNT(*) FROM information_schema.TABLE_CONSTRAINTS WHERE TABLE_NAME = 'People' AND CONSTRAINT_TYPE = 'UNIQUE'"));
            // drop with just a table name removes the table, leaving the schema empty.
            db.ExecuteQuery("drop People", null).Wait();
            Assert.Equal(0L, Scalar("people_text", "SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'people_text'"));
        }

        [Fact]
        public void QueryEngineTurnsCommandsIntoJson()
        {
            var engine = new QueryEngine();
            // Blocks on QueryJson so each case compares the plain JSON string.
            string Json(string query, params object[] values) => engine.QueryJson(query, values).Result;
            // add turns column=value pairs into keys, in order, with every value given as a JSON
            // string.
            Assert.Equal("{\"Name\":\"Ann\",\"Age\":\"30\"}", Json("add Name=@1, Age=@2 into People", "Ann", "30"));
            // The where column comes first with Operator1, followed by the columns to set, the
            // same layout Modify reads.
            Assert.Equal("{\"Name\":\"Ann\",\"Operator1\":\"=\",\"Age\":\"31\"}", Json("modify Age=@1 from People where Name=@2", "31", "Ann"));
            // and inserts Condition and Operator2 between the two conditions.
            Assert.Equal("{\"Name\":\"Ann\",\"Operator1\":\"=\",\"Condition\":\"and\",\"Operator2\":\">\",\"Age\":\"20\"}", Json("delete from People where Name=@1 and Age>@2", "Ann", "20"));
            Assert.Equal("{\"Title\":\"Heat\",\"Operator1\":\"=\"}", Json("delete from Films where Title=@1", "Heat"));
            // Spaces around the operator make no difference.
            Assert.Equal("{\"Title\":\"Heat\",\"Operator1\":\"=\"}", Json("delete from Films where Title = @1", "Heat"));
            Assert.Equal("{\"Shop_Brand\":\"Acme\",\"Operator1\":\"=\",\"Condition\":\"and\",\"Operator2\":\"<\",\"Order_Count\":\"5\"}", Json("delete from Shops where Shop_Brand=@1 and Order_Count<@2", "Acme", "5"));
            // Without a where clause, the JSON has an empty key and an empty Operator1, not an
            // empty string.
            Assert.Equal("{\"\":\"\",\"Operator1\":\"\"}", Json("delete from Films"));
            // join gives ForeignTable plus one <column>ForeignKey key per join condition: ID=@2
            // becomes IDForeignKey 1.
            Assert.Equal("{\"Name\":\"Cid\",\"ForeignTable\":\"Dept\",\"IDForeignKey\":\"1\",\"FloorForeignKey\":\"3\"}", Json("add Name=@1 into Emp join Dept where ID=@2 and Floor=@3", "Cid", "1", "3"));
            Assert.Equal("{\"Name\":\"Ann\",\"Operator1\":\"!=\"}", Json("select 2 from People where Name!=@1", "Ann"));
            // select all and drop with no where clause yield an empty string.
            Assert.Equal("", Json("select all from People"));
            // column(X) becomes an X key, unique(X) becomes UQ_X and primary(X) becomes PK_X, each
            // with an empty value.
            Assert.Equal("{\"City\":\"\"}", Json("add column(City) into People"));
            Assert.Equal("{\"City\":\"\"}", Json("drop column(City) from People"));
            Assert.Equal("{\"UQ_Name\":\"\"}", Json("add unique(Name) into People"));
            Assert.Equal("{\"UQ_Name\":\"\"}", Json("drop unique(Name) from People"));
            Assert.Equal("{\"UQ_Name\":\"\"}", Json("modify unique(Name) from People"));
            Assert.Equal("{\"PK_Name\":\"\"}", Json("modify primary(Name) from People"));
            Assert.Equal("", Json("drop People"));
            // Returns the word that follows the given keyword.
            Assert.Equal("People", engine.GetTableName("select all from People where Name=@1", "from"));
            // Leading spaces are skipped before the keyword is read.
            Assert.Equal("modify", engine.DetectQueryKeyword("  modify Age=@1 from People"));
            // Two placeholders with one value are expected to throw OverflowException; modify
            // without a where clause throws ArgumentNullException.
            Assert.Throws<OverflowException>(() => Json("add Name=@1, Age=@2 into People", "Ann"));
            Assert.Throws<ArgumentNullException>(() => Json("modify Age=@1 from People", "31"));
        }

        [Fact]
        public void JsonBecomesATypedObject()
        {
            // Each JSON property becomes a DataSet whose Type follows its token: string, int,
            // bool.
            var sets = DataSet.GetDataSets("{\"Name\":\"Ann\",\"Age\":30,\"Ok\":true}");
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(bool) }, sets.Select(x => x.Type));
            dynamic person = new ClassBuilder("Person").CreateObjectWithPropertyValue(sets);
            Assert.Equal(("Ann", 30, true), (person.Name, person.Age, person.Ok));
            var builder = new ClassBuilder("Person");
            var named = builder.CreateObjectWithPropertyValue(DataSet.GetDataSets("{\"FirstName\":\"A\",\"Name\":\"N\",\"Age\":3}"));
            // The lowercase "name" sets Name and leaves FirstName as "A", so matching ignores case
            // but compares whole names.
            builder.SetPropertyValueByName(named, "name", "B");
            builder.SetProperty(named, new DataSet { Name = "Age", Value = 4 });
            Assert.Equal(("A", "B", 4), (((dynamic)named).FirstName, ((dynamic)named).Name, ((dynamic)named).Age));
            var listed = DataSet.GetDataSets("{\"Tags\":[\"a\",\"b\"],\"Price\":1234.56789}");
            // An array becomes its compact JSON text, and a fractional number becomes a double.
            Assert.Equal(("[\"a\",\"b\"]", 1234.56789), ((string)listed[0].Value, (double)listed[1].Value));
        }
    }
}
