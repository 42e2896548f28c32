// Stand-in for Microsoft SQL Server, not SQL Server itself: tables of rows with one ID and one xml
// column, loaded from a folder and kept in memory, and the three statement shapes that
// Zalrivex.Xml.XQuery's XQuerySQLBuilder writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace SqlServerStandIn
{
    /// <summary>
    /// What a statement answers: one xml or bit value (null when no row has the ID), or a row count
    /// </summary>
    public class StatementResult
    {
        public const byte Xml = 0xF1;
        public const byte Bit = 0x68;

        public byte ColumnType;
        public object Value;
        public int Count;
    }

    /// <summary>
    /// Each subfolder of the data folder is a table, each file NAME.xml in it the row whose ID is NAME
    /// </summary>
    public class Database
    {
        private const String Id = @"\s+WHERE\s+\w+\s*=\s*('(?:[^']|'')*'|[^\s']+)\s*$";
        private const String XQuery = @"\(\s*'((?:[^']|'')*)'\s*\)";

        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\w+\.(query|exist)" + XQuery + @"\s*FROM\s+(\w+)" + Id,
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex Update = new Regex(@"^\s*UPDATE\s+(\w+)\s+SET\s+\w+\.modify" + XQuery + Id,
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly Dictionary<String, Dictionary<String, XmlDocument>> _tables =
            new Dictionary<String, Dictionary<String, XmlDocument>>(StringComparer.OrdinalIgnoreCase);

        public Database(String dataFolder)
        {
            foreach (String folder in Directory.GetDirectories(dataFolder))
            {
                Dictionary<String, XmlDocument> rows = new Dictionary<String, XmlDocument>();
                foreach (String file in Directory.GetFiles(folder, "*.xml"))
                {
                    XmlDocument row = new XmlDocument();
                    row.Load(file);
                    rows[Path.GetFileNameWithoutExtension(file)] = row;
                }
                _tables[Path.GetFileName(folder)] = rows;
            }
        }

        /// <summary>
        /// Runs col.query, col.exist or col.modify on the row of that ID; throws, with the reason, on anything else
        /// </summary>
        public StatementResult Execute(String sql)
        {
            lock (_tables)
            {
                Match select = Select.Match(sql);
                if (select.Success)
                {
                    XmlDocument row = FindRow(select.Groups[3].Value, select.Groups[4].Value);
                    bool exist = select.Groups[1].Value.Equals("exist", StringComparison.OrdinalIgnoreCase);
                    StatementResult result = new StatementResult { ColumnType = exist ? StatementResult.Bit : StatementResult.Xml };
                    if (row != null)
                    {
                        List<object> items = XQueryEvaluator.Evaluate(row, Unquote(select.Groups[2].Value));
                        result.Value = exist ? (object)(items.Count > 0) : XQueryEvaluator.Serialize(items);
                    }
                    return result;
                }

                Match update = Update.Match(sql);
                if (update.Success)
                {
                    XmlDocument row = FindRow(update.Groups[1].Value, update.Groups[3].Value);
                    if (row != null)
                        XQueryEvaluator.Modify(row, Unquote(update.Groups[2].Value));
                    return new StatementResult { Count = row == null ? 0 : 1 };
                }

                throw new NotSupportedException(String.Format("The stand-in runs only SELECT col.query, SELECT col.exist and UPDATE SET col.modify on one ID: {0}", sql));
            }
        }

        private XmlDocument FindRow(String table, String id)
        {
            Dictionary<String, XmlDocument> rows;
            if (!_tables.TryGetValue(table, out rows))
                throw new InvalidOperationException(String.Format("Invalid object name '{0}'.", table));

            if (id.StartsWith("'"))
                id = Unquote(id.Substring(1, id.Length - 2));

            XmlDocument row;
            return rows.TryGetValue(id, out row) ? row : null;
        }

        private static String Unquote(String text)
        {
            return text.Replace("''", "'");
        }
    }
}
