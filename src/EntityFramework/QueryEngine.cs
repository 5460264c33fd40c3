/*
 * Translates a small keyword-led query text (add, modify, delete, select, drop) into a flat JSON
 * object string whose values come from a caller-supplied list. QueryJson picks a builder from the
 * leading keyword. The builders slice the text between keywords with ExtractString and parse
 * "column=@n" pairs and where-clause conditions into dictionaries. SetValue then swaps each "@n"
 * placeholder for the n-th supplied value, counting from 1. The JSON is assembled by string
 * concatenation, with JsonText escaping most keys and values, and the class keeps no fields, so
 * each call depends only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PelvoNia.EntityFramework.Interface;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Linq;

namespace PelvoNia.EntityFramework
{
    public class QueryEngine : IQueryEngine
    {
        /// <summary>
        /// Returns the first of add, append, modify, select, delete or drop that the trimmed query
        /// begins with, ignoring case, or an empty string when none matches. Only the start is
        /// checked, so "selection ..." also yields "select".
        /// </summary>
        public string DetectQueryKeyword(string query)
        {
            var keyword = string.Empty;
            try
            {
                query = query.Trim();
                if (query.StartsWith("add", StringComparison.OrdinalIgnoreCase)
)
                {
                    keyword = "add";
                }
                else if (query.StartsWith("append", StringComparison.OrdinalIgnoreCase))
                {
                    keyword = "append";
                }
                else if (query.StartsWith("modify", StringComparison.OrdinalIgnoreCase))
                {
                    keyword = "modify";
                }
                else if (query.StartsWith("select", StringComparison.OrdinalIgnoreCase))
                {
                    keyword = "select";
                }
                else if (query.StartsWith("delete", StringComparison.OrdinalIgnoreCase))
                {
                    keyword = "delete";
                }
                else if (query.StartsWith("drop", StringComparison.OrdinalIgnoreCase))
                {
                    keyword = "drop";
                }
            }catch(Exception ex)
            {
                // A null query fails at Trim; that and any other exception is rethrown as a plain
                // Exception that keeps only the message.
                throw new Exception(ex.Message);
            }
            return keyword;
        }

        private string SubString(string query,int index1, int length1,int index2)
        {
            StringBuilder str = new StringBuilder();
            for(int i = index1 + length1;i < index2; i++)
            {
                str.Append(query[i]);
            }
            return str.ToString();
        }

        /// <summary>
        /// Static copy of SubString for the static extraction path, with the same bounds and the
        /// same empty-result rule.
        /// </summary>
        private static string SubStaticString(string query, int index1, int length1, int index2)
        {
            StringBuilder str = new StringBuilder();
            for (int i = index1 + length1; i < index2; i++)
            {
                str.Append(query[i]);
            }
            return str.ToString();
        }

        public string ExtractString(string query, string firstKeyword, string? lastKeyword = null)
        {
            var count1 = firstKeyword.Trim().Length;
            var index1 = query.IndexOf(firstKeyword,StringComparison.OrdinalIgnoreCase);
            string str = string.Empty;
            // A query without the keyword has no text after it.
            if (index1 == -1)
            {
                return str;
            }
            if (lastKeyword != null)
            {
                var count2 = lastKeyword.Trim().Length;
                var index2 = query.IndexOf(lastKeyword, StringComparison.OrdinalIgnoreCase);
                str = SubString(query, index1, count1, index2).Trim();
            }
            else
            {
               // With no end keyword the slice runs to the end of the query, so GetTableName and
               // the where-clause readers see everything after the keyword.
               str = query.Substring(index1 + count1);
            }
            return str.Trim();
        }

        /// <summary>
        /// Static twin of ExtractString used by GetMiddleKeyword, with the same matching and
        /// empty-result rules.
        /// </summary>
        private static string ExtractStaticString(string query, string firstKeyword, string? lastKeyword = null)
        {
            var count1 = firstKeyword.Trim().Length;
            var index1 = query.IndexOf(firstKeyword, StringComparison.OrdinalIgnoreCase);
            string str = string.Empty;
            if (index1 == -1)
            {
                return str;
            }
            if (lastKeyword != null)
            {
                var count2 = lastKeyword.Trim().Length;
                var index2 = query.IndexOf(lastKeyword, StringComparison.OrdinalIgnoreCase);
                str = SubStaticString(query, index1, count1, index2).Trim();
            }
            else
            {
                str = query.Substring(index1 + count1);
            }
            return str.Trim();
        }

        private string[] ColumnAndValues(string query, string firsKeyword, string? lastKeyword = null)
        {
            var columnAndvalue = ExtractString(query, firsKeyword, lastKeyword);
            if (string.IsNullOrEmpty(columnAndvalue))
            {
                throw new ArgumentNullException("Query Syntax Error: query must have column and value");
            }
            var eachcolumnAndValue = columnAndvalue.Split(",", StringSplitOptions.RemoveEmptyEntries);
            return eachcolumnAndValue;
        }

        /// <summary>
        /// Splits the text between the keywords at '(' into at most 41 pieces, dropping empty ones,
        /// so "Unique (email)" gives "Unique " and "email)". Callers read the second piece as the
        /// column, so a '(' must be present; without one, indexing that piece throws. Throws
        /// ArgumentNullException when the slice is empty.
        /// </summary>
        private string[] Column(string query, string firsKeyword, string? lastKeyword = null)
        {
            var column = ExtractString(query, firsKeyword, lastKeyword);
            if (string.IsNullOrEmpty(column))
            {
                throw new ArgumentNullException("Query Syntax Error: query must have column and value");
            }
            var eachcolumnAndValue = column.Split('(',41, StringSplitOptions.RemoveEmptyEntries);
            return eachcolumnAndValue;
        }

       

        private Dictionary<string,object> ColumnValueDictionary(string query, string firstKeyword,string? lastkeyword = null)
        {
            StringBuilder sb = new StringBuilder();
            var ColumnAndValue = ColumnAndValues(query, firstKeyword, lastkeyword);
            Dictionary<string, object> ColumnAndValueDictionary = new Dictionary<string, object>();
            if (ColumnAndValue == null)
            {
                throw new ArgumentNullException("Query Syntax Error: using multiple columns and values , it must be seperated by comma(,)");
            }
            foreach (var colValue in ColumnAndValue)
            {
                if (!colValue.Contains("="))
                {
                    throw new ArgumentNullException("Query Syntax Error: "+colValue);
                }
                var values = colValue.Split('=',StringSplitOptions.RemoveEmptyEntries);
                var column = values[0].Trim();
                var value = values[1].Trim();
                if (!ColumnAndValueDictionary.ContainsKey(column))
                {
                    ColumnAndValueDictionary.Add(column, value);
                }
            }
            return ColumnAndValueDictionary;
        }



        private Dictionary<string,object> SetValue(Dictionary<string, object> ColumnAndValueDictionary, IEnumerable<object> values)
        {
            try
            {
                if (ColumnAndValueDictionary != null)
                {
                    // Materialised once so that every key can look up its value by index.
                    var valueArray = values.ToArray();
                    foreach (string key in ColumnAndValueDictionary.Keys)
                    {
                        string val = ColumnAndValueDictionary[key].ToString().Replace("@", "");
                        int indexValue = short.Parse(val);
                        ColumnAndValueDictionary[key] = valueArray[indexValue - 1];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new OverflowException("the values and indentifier must have equal count");
            }
            return ColumnAndValueDictionary;
        }

        /// <summary>
        /// Produces the JSON-escaped body of a value's text without surrounding quotes.
        /// JsonConvert.ToString returns a quoted, escaped string literal, and its first and last
        /// characters are cut off. Example: a"b becomes a\"b, and null becomes an empty string. The
        /// caller writes its own quotes.
        /// </summary>
        private static string JsonText(object value)
        {
            var quoted = Newtonsoft.Json.JsonConvert.ToString(value?.ToString() ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Merges two dictionaries: every entry of the first, then the entries of the second whose
        /// keys the first lacks. On a shared key, the first dictionary's value wins.
        /// </summary>
        private static Dictionary<string,string> JoinDictionary(Dictionary<string, string> dictionary1, Dictionary<string, string> dictionary2)
        {
            var dict = dictionary1.Concat(dictionary2.Where(x => !dictionary1.ContainsKey(x.Key)))
                .ToDictionary(x => x.Key, y => y.Value);
            return dict;
        }

        public string GetTableName(string query,string keyword)
        {
            var result = ExtractString(query, keyword);
            string tableName = string.Empty;
            if (string.IsNullOrEmpty(result))
            {
                throw new ArgumentNullException("Query Syntax Error");
            }
            return result.Split(' ')[0];
        }

        private string GetOperator1(string query)
        {
            StringBuilder sb = new StringBuilder();
            var parameter = ExtractString(query, "where");
            var charArray = parameter.ToArray();
            foreach (char ch in charArray)
            {
                if (Char.IsSymbol(ch))
                {
                    sb.Append(ch);
                }
                else
                {
                    // '!' is punctuation, so it cannot be collected as a symbol; it is written out
                    // as "!=" and the scan stops there. '_' and '-' belong to column names.
                    if (Char.IsPunctuation(ch) && ch != '_' && ch != '-')
                    {
                        if(ch == '!')
                        {
                            sb.Append("!=");
                        }
                        break;
                    }
                }
            }
            return sb.ToString();
        }

        private string GetOperator2(string query)
        {
            StringBuilder sb = new StringBuilder();
            var parameter = ExtractString(query, "where");
            var condition = GetCondition(query);
            if (!String.IsNullOrEmpty(condition))
            {
                 var parameterSplit = parameter.Split(" " + condition + " ",StringSplitOptions.RemoveEmptyEntries);
                 if(parameterSplit.Length > 1 && parameterSplit.Length <= 2)

                 {
                    var condition2 = parameterSplit[1];
                    var charArray = condition2.ToArray();
                    foreach (char ch in charArray)
                    {
                        if (Char.IsSymbol(ch))
                        {
                            sb.Append(ch);
                        }
                        else
                        {
                            if (Char.IsPunctuation(ch) && ch != '_' && ch != '-')
                            {
                                if (ch == '!')
                                {
                                    sb.Append("!=");
                                }
                                break;
                            }
                        }
                    }
                 }
            }
            return sb.ToString();
        }

        private string GetCondition(string query)
        {
            string parameter = ExtractString(query, "where");
            // The joining word is the first all-letter word after the first token, surrounded by
            // spaces: "a=@1 and b=@2" and "a = @1 and b = @2" give "and", "a = @1" gives none.
            var parameterArray = parameter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string condition = string.Empty;
            if (parameterArray.Length > 2)
            {
                // The word keeps its case, and the later splits on " " + condition + " " are
                // case-sensitive, so they find it exactly as written.
                condition = parameterArray.Skip(1).FirstOrDefault(x => x.All(char.IsLetter)) ?? string.Empty;
            }
            return condition;
        }

        private string[] CheckAndSplit(string query)
        {
            string[] parameter = null;
            if (query.Contains("!="))
            {
                parameter = query.Split("!=", StringSplitOptions.RemoveEmptyEntries);
            }
            else if (query.Contains("="))
            {
                parameter = query.Split("=", StringSplitOptions.RemoveEmptyEntries);
            }
            else if (query.Contains(">"))
            {
                parameter = query.Split(">", StringSplitOptions.RemoveEmptyEntries);
            }
            else if (query.Contains("<"))
            {
                parameter = query.Split("<", StringSplitOptions.RemoveEmptyEntries);
            }
            return parameter;
        }

        private Dictionary<string,object> GetConditionColumnValue(string query)
        {
            Dictionary<string, object> keyValuePair = new Dictionary<string, object>();
            if(query.Contains("where", StringComparison.OrdinalIgnoreCase))
            {
                string parameter = ExtractString(query, "where");
                var condition = GetCondition(query);
                if (!string.IsNullOrEmpty(condition))
                {
                    var parameterArray = parameter.Split(" " + condition + " ", StringSplitOptions.RemoveEmptyEntries);
                    foreach (var par in parameterArray)
                    {
                        var values = CheckAndSplit(par);
                        var column = values[0].Trim();
                        var value = values[1].Trim();
                        if (!keyValuePair.ContainsKey(column))
                        {
                            keyValuePair.Add(column, value);
                        }
                    }
                }
                else
                {
                    var values = CheckAndSplit(parameter);
                    var column = values[0].Trim();
                    var value = values[1].Trim();
                    if (!keyValuePair.ContainsKey(column))
                    {
                        keyValuePair.Add(column, value);
                    }
                }
            }
            return keyValuePair;
        }

        /// <summary>
        /// This method is used as static method
        /// which will extract the content between add/modify/delete into/from/set
        /// </summary>
        public static string GetMiddleKeyword(string query,string startKeyword,string endkeyword)
        {
            var result = ExtractStaticString(query, startKeyword, endkeyword);
            // The slice is lowercased, stripped of all whitespace and cut at the first '('. So
            // "add Unique (email) into users" yields "unique" and "add name=@1 into users" yields
            // "name=@1", and callers compare the result against lowercase words.
            string middleContent = RemoveWhiteSpace(result.Trim().ToLower());
            int bracketPosition = middleContent.IndexOf('(');
            if (bracketPosition != -1)
            {
                middleContent = middleContent.Remove(bracketPosition);
            }
            return middleContent;
        }

        private string AddColumnValueQueryJson(string query,IEnumerable<object> values)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            var col_val_dictionary = SetValue(ColumnValueDictionary(query, "add", "into"), values);
            int count = 1;
            foreach (string column in col_val_dictionary.Keys)
            {
                stringBuilder.Append("\"" + JsonText(column)+"\"" + ":\"" + JsonText(col_val_dictionary[column]) + "\"");
                if (count < col_val_dictionary.Count)
                {
                    stringBuilder.Append(",");
                }
                count++;
            }
            // The test finds "join" anywhere in the text, ignoring case. For a join, the where
            // conditions are resolved from the same value list, so their placeholders share one
            // 1-based numbering with the added columns.
            if (query.Contains("join", StringComparison.OrdinalIgnoreCase))
            {
                var condition_col_val_dictionary = SetValue(GetConditionColumnValue(query), values);
                var foreignTable = GetTableName(query, "join");
                stringBuilder.Append(",");
                stringBuilder.Append("\"ForeignTable\""+":\"" + JsonText(foreignTable) + "\"");
                // Restarting count at 0 with the "<= 1" test writes at most the first two
                // condition columns, each keyed as the column name followed by "ForeignKey".
                // Example: "add name=@1 into orders join users where userId=@2" with ["A", 7]
                // gives {"name":"A","ForeignTable":"users","userIdForeignKey":"7"}.
                count = 0;
                foreach (string column in condition_col_val_dictionary.Keys)
                {
                    if (count <= 1)
                    {
                        stringBuilder.Append(",\"" + JsonText(column) + "ForeignKey\"" + ":\"" + JsonText(condition_col_val_dictionary[column]) + "\"");
                    }
                    count++;
                }
            }
            stringBuilder.Append("}");
            var jsonString = stringBuilder.ToString();
            return jsonString;
        }

        /// <summary>
        /// Chooses the add form from the word between "add" and "into": "column" and "unique" go to
        /// the schema builders, and any other text is treated as column=value pairs.
        /// </summary>
        private string AddQueryJson(string query,IEnumerable<object> value)
        {
            var beforeColon = GetMiddleKeyword(query, "add", "into");
            string queryJson = String.Empty;
            switch (beforeColon)
            {
                case "column":
                    queryJson = addColumnQueryJson(query);
                    break;
                case "unique":
                    queryJson = addUniqueQueryJson(query);
                    break;
                default:
                    queryJson = AddColumnValueQueryJson(query,value);
                    break;
            }
            return queryJson;
            
        }

        /// <summary>
        /// Removes every character for which Char.IsWhiteSpace is true, including tabs and line
        /// breaks; a null value throws at ToCharArray.
        /// </summary>
        public static string RemoveWhiteSpace(string value)
        {
            StringBuilder sb = new StringBuilder();
            var charValue = value.ToCharArray();
            foreach (char ch in charValue)
            {
                if (!Char.IsWhiteSpace(ch))
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds {"name":""} for "add Column(name) into ..." queries. The whitespace-free slice
        /// must equal "Column(" plus the second piece from Column, so any whitespace after the '('
        /// makes the test fail and the method returns an empty string. TrimEnd(')') drops the
        /// closing bracket from the name.
        /// </summary>
        private string addColumnQueryJson(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            var columnArray = Column(query, "add", "into");
            var fulltext = ExtractString(query, "add", "into").Trim();
            fulltext = RemoveWhiteSpace(fulltext);
            if (fulltext.Equals("Column("+columnArray[1], StringComparison.OrdinalIgnoreCase))
            {
                stringBuilder.Append("{");
                stringBuilder.Append("\"" + columnArray[1].Trim().TrimEnd(')') + "\"" + ":\"" + String.Empty + "\"");
                stringBuilder.Append("}");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same shape as addColumnQueryJson, but for "drop Column(name) from ...". It returns
        /// {"name":""}, or an empty string when the text does not match.
        /// </summary>
        private string dropColumnQueryJson(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            var columnArray = Column(query, "drop", "from");
            var fulltext = ExtractString(query, "drop", "from").Trim();
            fulltext = RemoveWhiteSpace(fulltext);
            if (fulltext.Equals("Column(" + columnArray[1], StringComparison.OrdinalIgnoreCase))
            {
                stringBuilder.Append("{");
                stringBuilder.Append("\"" + columnArray[1].Trim().TrimEnd(')') + "\"" + ":\"" + String.Empty + "\"");
                stringBuilder.Append("}");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// For "modify Primary(name) from ...", returns {"PK_name":""}. The slice is not trimmed
        /// here, but RemoveWhiteSpace removes the outer spaces anyway, so the comparison behaves as
        /// in the add builders.
        /// </summary>
        private string ModifyPrimaryQueryJson(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            var columnArray = Column(query, "modify", "from");
            var fulltext = ExtractString(query, "modify", "from");
            fulltext = RemoveWhiteSpace(fulltext);
            if (fulltext.Equals("Primary(" + columnArray[1], StringComparison.OrdinalIgnoreCase))
            {
                stringBuilder.Append("{");
                stringBuilder.Append("\"" + "PK_"+columnArray[1].Trim().TrimEnd(')') + "\":\"" + String.Empty + "\"");
                stringBuilder.Append("}");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// For "add Unique(name) into ...", returns {"UQ_name":""}. It returns an empty string when
        /// the whitespace-free text is not exactly "Unique(" followed by the bracketed part.
        /// </summary>
        private string addUniqueQueryJson(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            var columnArray = Column(query, "add", "into");
            var fulltext = ExtractString(query, "add", "into").Trim();
            fulltext = RemoveWhiteSpace(fulltext);
            if (fulltext.Equals("Unique(" + columnArray[1], StringComparison.OrdinalIgnoreCase))
            {
                stringBuilder.Append("{");
                stringBuilder.Append("\"" + "UQ_" + columnArray[1].Trim().TrimEnd(')') + "\"" + ":\"" + String.Empty + "\"");
                stringBuilder.Append("}");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Drop counterpart of addUniqueQueryJson: it reads between "drop" and "from" and produces
        /// the same "UQ_" key.
        /// </summary>
        private string dropUniqueQueryJson(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            var columnArray = Column(query, "drop", "from");
            var fulltext = ExtractString(query, "drop", "from").Trim();
            fulltext = RemoveWhiteSpace(fulltext);
            if (fulltext.Equals("Unique(" + columnArray[1], StringComparison.OrdinalIgnoreCase))
            {
                stringBuilder.Append("{");
                stringBuilder.Append("\"" + "UQ_" + columnArray[1].Trim().TrimEnd(')') + "\"" + ":\"" + String.Empty + "\"");
                stringBuilder.Append("}");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Modify counterpart of the unique builders, reading between "modify" and "from".
        /// </summary>
        private string ModifyUniqueQueryJson(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            var columnArray = Column(query, "modify", "from");
            var fulltext = ExtractString(query, "modify", "from");
            fulltext = RemoveWhiteSpace(fulltext);
            if (fulltext.Equals("Unique(" + columnArray[1], StringComparison.OrdinalIgnoreCase))
            {
                stringBuilder.Append("{");
                stringBuilder.Append("\"" + "UQ_" + columnArray[1].Trim().TrimEnd(')') + "\":\"" + String.Empty + "\"");
                stringBuilder.Append("}");
            }
            return stringBuilder.ToString();
        }

        private string ModifyValueQueryJson(string query, IEnumerable<object> values)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            var col_val_dictionary = SetValue(ColumnValueDictionary(query, "modify", "from"), values);
            // Condition placeholders are resolved before the where check, from the same value list
            // as the set pairs, so both draw on one 1-based numbering.
            var condition_col_val_dictionary = SetValue(GetConditionColumnValue(query),values);
            if (query.Contains("where", StringComparison.OrdinalIgnoreCase))
            {
                if (condition_col_val_dictionary != null)
                {
                    var condition = GetCondition(query);
                    // A Dictionary's Keys and Values enumerate in matching order, so
                    // FirstOrDefault on each pairs the first column with its own value;
                    // LastOrDefault below pairs the same way.
                    stringBuilder.Append("\"" + JsonText(condition_col_val_dictionary.Keys?.FirstOrDefault()) + "\"" + ":\"" + JsonText(condition_col_val_dictionary.Values?.FirstOrDefault()) + "\"");
                    stringBuilder.Append(",");
                    stringBuilder.Append("\"Operator1\"" + ":\"" + GetOperator1(query) + "\"");
                    stringBuilder.Append(",");
                    int count = 1;
                    foreach (string column in col_val_dictionary.Keys)
                    {
                        stringBuilder.Append("\"" + JsonText(column) + "\"" + ":\"" + JsonText(col_val_dictionary[column]) + "\"");
                        if (count < col_val_dictionary.Count)
                        {
                            stringBuilder.Append(",");
                        }
                        count++;
                    }
                    if (!String.IsNullOrEmpty(condition))
                    {
                        stringBuilder.Append(",");
                        stringBuilder.Append("\"Condition\"" + ":\"" + JsonText(condition) + "\"");
                        stringBuilder.Append(",");
                        stringBuilder.Append("\"Operator2\"" + ":\"" + GetOperator2(query) + "\"");
                        stringBuilder.Append(",");
                        // Only the first and last condition pairs are written, so with two
                        // conditions on distinct columns this is the second one.
                        stringBuilder.Append("\"" + JsonText(condition_col_val_dictionary.Keys?.LastOrDefault()) + "\"" + ":\"" + JsonText(condition_col_val_dictionary.Values?.LastOrDefault()) + "\"");
                    }
                    stringBuilder.Append("}");
                }
                else
                {
                    throw new Exception("Query Syntax Error");
                }
            }
            else
            {
                throw new ArgumentNullException("modify query is a conditional query which require' where keyword");
            }
            return stringBuilder.ToString();
        }

        private string DeleteQueryJson(string query,IEnumerable<object> values)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            var condition_col_val_dictionary = SetValue(GetConditionColumnValue(query),values);
            if (condition_col_val_dictionary != null)
            {
                var condition = GetCondition(query);
                stringBuilder.Append("\"" + JsonText(condition_col_val_dictionary.Keys?.FirstOrDefault())
+ "\"" + ":\"" + JsonText(condition_col_val_dictionary.Values?.FirstOrDefault()) + "\"");
                stringBuilder.Append(",");
                stringBuilder.Append("\"Operator1\"" + ":\"" + GetOperator1(query) + "\"");
                if (!String.IsNullOrEmpty(condition))
                {
                    stringBuilder.Append(",");
                    stringBuilder.Append("\"Condition\"" + ":\"" + JsonText(condition) + "\"");
                    stringBuilder.Append(",");
                    stringBuilder.Append("\"Operator2\"" + ":\"" + GetOperator2(query) + "\"");
                    stringBuilder.Append(",");
                    stringBuilder.Append("\"" + JsonText(condition_col_val_dictionary.Keys?.LastOrDefault()) + "\"" + ":\"" + JsonText(condition_col_val_dictionary.Values?.LastOrDefault()) + "\"");
                }
                stringBuilder.Append("}");
            }
            else
            {
                throw new Exception("Query Syntax Error");
            }
            return stringBuilder.ToString();
        }

        private string SeleteQueryJson(string query,IEnumerable<object> values)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("Query cannot be null");
            }
            StringBuilder stringBuilder = new StringBuilder();

            if (query.Contains("where", StringComparison.OrdinalIgnoreCase))
            {
                var condition_col_val_dictionary = SetValue(GetConditionColumnValue(query), values);
                if (condition_col_val_dictionary != null)
                {
                    stringBuilder.Append("{");
                    var condition = GetCondition(query);
                    stringBuilder.Append("\"" + JsonText(condition_col_val_dictionary.Keys?.FirstOrDefault()) + "\"" + ":\"" + JsonText(condition_col_val_dictionary.Values?.FirstOrDefault()) + "\"");
                    stringBuilder.Append(",");
                    stringBuilder.Append("\"Operator1\"" + ":\"" + GetOperator1(query) + "\"");
                    if (!String.IsNullOrEmpty(condition))
                    {
                        stringBuilder.Append(",");
                        stringBuilder.Append("\"Condition\"" + ":\"" + JsonText(condition) + "\"");
                        stringBuilder.Append(",");
                        stringBuilder.Append("\"Operator2\"" + ":\"" + GetOperator2(query) + "\"");
                        stringBuilder.Append(",");
                        stringBuilder.Append("\"" + JsonText(condition_col_val_dictionary.Keys?.LastOrDefault()) + "\"" + ":\"" + JsonText(condition_col_val_dictionary.Values?.LastOrDefault()) + "\"");
                    }
                    stringBuilder.Append("}");
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Chooses the drop form from the word between "drop" and "from". Only "column" and
        /// "unique" produce output; any other text gives an empty string.
        /// </summary>
        private string DropQueryJson(string query)
        {
            var beforeColon = GetMiddleKeyword(query, "drop", "from");
            string queryJson = String.Empty;
            switch (beforeColon)
            {
                case "column":
                    queryJson = dropColumnQueryJson(query);
                    break;
                case "unique":
                    queryJson = dropUniqueQueryJson(query);
                    break;
              
            }
            return queryJson;
        }

        /// <summary>
        /// Chooses the modify form: "primary" and "unique" go to the constraint builders, and
        /// anything else is treated as column=value pairs with a where clause.
        /// </summary>
        private string ModifyQueryJson(string query, IEnumerable<object> value)
        {
            var beforeColon = GetMiddleKeyword(query, "modify", "from");
            string queryJson = String.Empty;
            switch (beforeColon)
            {
                case "primary":
                    queryJson = ModifyPrimaryQueryJson(query);
                    break;
                case "unique":
                    queryJson = ModifyUniqueQueryJson(query);
                    break;
                default:
                    queryJson = ModifyValueQueryJson(query,value);
                    break;
            }
            return queryJson;
        }

        /// <summary>
        /// Public entry point that detects the leading keyword and hands the query to the matching
        /// builder. "append", or a query with no recognised keyword, falls through the switch and
        /// yields an empty string. All work runs synchronously and the result is wrapped in a
        /// completed task, so parsing exceptions are thrown by this call itself rather than stored
        /// in the task.
        /// </summary>
        public Task<string> QueryJson(string query,IEnumerable<object> values)
        {
            var keyword = DetectQueryKeyword(query);
            string resultantString = String.Empty;
            switch (keyword)
            {
                case "add":
                    resultantString = AddQueryJson(query,values);
                    break;
                case "modify":
                    resultantString = ModifyQueryJson(query,values);
                    break;
                case "delete":
                    resultantString = DeleteQueryJson(query,values);
                    break;
                case "select":
                    resultantString = SeleteQueryJson(query,values);
                    break;
                case "drop":
                    resultantString = DropQueryJson(query);
                    break;
            }

            return Task.FromResult(resultantString);

          
        }

        
    }
}
