/*
 * A table-level data access contract in which rows and schema changes are addressed by table name
 * and passed as JSON strings. It covers adding, modifying, deleting and dropping rows, columns,
 * primary keys and unique constraints. It also reads results as JSON or as objects and runs raw
 * queries with values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelvoNia.EntityFramework.Interface
{
    public interface IDbContext
    {

        public Task Add(string tableName, string jsonString);
        public Task Modify(string tableName, string jsonString);
        public Task ModifyPrimaryKey(string tableName, string jsonString);

        public Task ModifyUnique(string tableName, string jsonString);

        public Task AddColumn(string tableName, string jsonString);
        public Task AddUnique(string tableName, string jsonString);
        public Task Delete(string tableName, string jsonString);
        public Task Drop(string tableName);
        public Task DropColumn(string tableName, string jsonString);
        public Task DropUnique(string tableName, string jsonString);
        /// <summary>
        /// jsonString defaults to null and count defaults to 0, so Get("t") passes only a table
        /// name.
        /// </summary>
        public Task<string> Get(string tableName, string jsonString = null, int count = 0);
        public Task<IEnumerable<object>> GetObject(string tableName, string jsonString = null, int count = 0);
        public Task ExecuteScalar(string query);
        public Task ExecuteNonQuery(string query);
        /// <summary>
        /// This is the only member without the public modifier, which makes no difference because
        /// interface members are public by default.
        /// </summary>
        Task ExecuteInsertNonQuery(string query, object value);
        public Task<IEnumerable<object>> ExecuteReader(string tabelName, object queryCondition, int count = 0);
        public Task<IEnumerable<object>> ExecuteReader(string tabelName, int count = 0);
        public Task ExecuteQuery(string query, IEnumerable<object> values);
        public Task<IEnumerable<object>> ExecuteQueryReader(string query, IEnumerable<object> values);

    }
}
