/*
 * A query string parsing contract: it detects the keyword and the table name, extracts text
 * between keywords, and runs a query with values to produce JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelvoNia.EntityFramework.Interface
{
    public interface IQueryEngine
    {
        Task<string> QueryJson(string query, IEnumerable<object> values);

        /// <summary>
        /// Detect keyword from a query.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        string DetectQueryKeyword(string query);
        string GetTableName(string query, string keyword);
        /// <summary>
        /// lastKeyword is optional and defaults to null.
        /// </summary>
        string ExtractString(string query, string firstKeyword, string lastKeyword = null);

    }
}
