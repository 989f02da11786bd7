// Stands in for SQL Server, which cannot run here: turns the T-SQL it receives into SQLite's dialect,
// only as far as the project's statements need.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Text-level translation of T-SQL. String literals are masked first, so that no rule touches
    /// their contents.
    /// </summary>
    internal static class Sql
    {
        private const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// The statements of a batch: separated by semicolons, or by a blank line as LINQ to SQL
        /// separates an INSERT from the SELECT that reads the new identity.
        /// </summary>
        public static List<string> Split(string batch)
        {
            var literals = new List<string>();
            var statements = new List<string>();
            foreach (string part in Regex.Split(Mask(batch, literals), @";|\r?\n[ \t]*\r?\n"))
            {
                if (part.Trim().Length > 0)
                {
                    statements.Add(Unmask(part.Trim(), literals));
                }
            }
            return statements;
        }

        /// <summary>
        /// Translates one statement: dbo qualifiers, N'' literals, ISNULL, GETUTCDATE(),
        /// SCOPE_IDENTITY(), (MAX) sizes, CONVERT and TOP (n).
        /// </summary>
        public static string Translate(string statement)
        {
            var literals = new List<string>();
            string s = Mask(statement, literals);
            s = Regex.Replace(s, @"\[dbo\]\.|\bdbo\.", "", I);
            s = Regex.Replace(s, @"(?<!\w)N(?=\u0001)", "");
            s = Regex.Replace(s, @"\(\s*MAX\s*\)", "", I);
            s = Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", I);
            s = Regex.Replace(s, @"\bGETUTCDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now')", I);
            s = Regex.Replace(s, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", I);
            Match m;
            while ((m = Regex.Match(s, @"\bCONVERT\s*\(", I)).Success)
            {
                // CONVERT(type, expr) becomes CAST(expr AS type).
                int open = m.Index + m.Length - 1;
                int close = CloseParen(s, open);
                List<string> args = SplitTopLevel(s.Substring(open + 1, close - open - 1));
                s = s.Substring(0, m.Index) + "CAST(" + args[1].Trim() + " AS " + args[0].Trim() + ")" + s.Substring(close + 1);
            }
            while ((m = Regex.Match(s, @"\bTOP\s*\(", I)).Success)
            {
                // TOP (n) moves to a LIMIT at the end of its own SELECT.
                int close = CloseParen(s, m.Index + m.Length - 1);
                string limit = s.Substring(m.Index + m.Length, close - m.Index - m.Length);
                int end = EndOfSelect(s, close + 1);
                s = s.Substring(0, m.Index) + s.Substring(close + 1, end - close - 1).TrimEnd() + " LIMIT " + limit + s.Substring(end);
            }
            return Unmask(s, literals);
        }

        /// <summary>
        /// CREATE TABLE: IDENTITY columns become SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, text
        /// columns compare case-insensitively and check their length (so that too long a value fails
        /// as SQL Server's error 8152 does). Each column's declared type is handed to record.
        /// </summary>
        public static string TranslateCreateTable(string statement, Action<string, string, string> record)
        {
            var literals = new List<string>();
            string s = Mask(statement, literals);
            Match m = Regex.Match(s, @"^\s*CREATE\s+TABLE\s+(\S+)\s*\((.*)\)\s*$", I);
            string table = Name(m.Groups[1].Value);
            var items = new List<string>();
            foreach (string item in SplitTopLevel(m.Groups[2].Value))
            {
                string text = item.Trim();
                Match c = Regex.Match(text, @"^\[?(\w+)\]?\s+(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*\d+\s*)?\))?(.*)$", I);
                if (!c.Success || Regex.IsMatch(text, @"^(CONSTRAINT|PRIMARY|FOREIGN|UNIQUE|CHECK)\b", I))
                {
                    items.Add(text);
                    continue;
                }
                string column = c.Groups[1].Value;
                string type = c.Groups[2].Value.ToUpperInvariant();
                record(table, column, type);
                if (Regex.IsMatch(c.Groups[4].Value, @"\bIDENTITY\b", I))
                {
                    items.Add("[" + column + "] INTEGER PRIMARY KEY AUTOINCREMENT");
                    continue;
                }
                string definition = "[" + column + "] " + type;
                if (type.Contains("CHAR") || type.Contains("TEXT"))
                {
                    definition += " COLLATE NOCASE";
                    if (int.TryParse(c.Groups[3].Value, out int size))
                    {
                        definition += " CHECK (length([" + column + "]) <= " + size + ")";
                    }
                }
                items.Add(definition + " " + c.Groups[4].Value.Trim());
            }
            return Translate(Unmask("CREATE TABLE [" + table + "] (" + string.Join(", ", items) + ")", literals));
        }

        /// <summary>
        /// The declared type of each column of a SELECT's outer select list, where it can be read
        /// from the text (CAST, COUNT, aggregates of a column, column references); null otherwise.
        /// </summary>
        public static List<string> SelectListTypes(string statement, Func<string, string> columnType)
        {
            var types = new List<string>();
            var literals = new List<string>();
            string s = Mask(statement, literals);
            Match select = Regex.Match(s, @"^\s*SELECT\s+(DISTINCT\s+)?", I);
            if (select.Success)
            {
                Match from = Regex.Match(Flatten(s), @"\b(FROM|WHERE|GROUP|ORDER|LIMIT|UNION)\b", I);
                int end = from.Success ? from.Index : s.Length;
                foreach (string item in SplitTopLevel(s.Substring(select.Length, Math.Max(0, end - select.Length))))
                {
                    types.Add(ExpressionType(item.Trim(), columnType));
                }
            }
            return types;
        }

        /// <summary>
        /// The parameter names a statement uses, outside its string literals.
        /// </summary>
        public static List<string> Parameters(string statement)
        {
            var names = new List<string>();
            foreach (Match m in Regex.Matches(Mask(statement, new List<string>()), @"@\w+"))
            {
                if (!names.Contains(m.Value))
                {
                    names.Add(m.Value);
                }
            }
            return names;
        }

        /// <summary>
        /// An object name without its dbo schema and brackets: [dbo].[Log] gives Log.
        /// </summary>
        public static string Name(string name)
        {
            return Regex.Replace(name, @"\[dbo\]\.|\bdbo\.", "", I).Trim('[', ']');
        }

        /// <summary>
        /// Splits at the separator where it is outside parentheses, brackets and quotes.
        /// </summary>
        public static List<string> SplitTopLevel(string s, char separator = ',')
        {
            var parts = new List<string>();
            string flat = Flatten(s);
            int start = 0;
            for (int i = 0; i < flat.Length; i++)
            {
                if (flat[i] == separator)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (s.Substring(start).Trim().Length > 0 || parts.Count > 0)
            {
                parts.Add(s.Substring(start));
            }
            return parts;
        }

        /// <summary>
        /// The index of the parenthesis that closes the one at open.
        /// </summary>
        public static int CloseParen(string s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Length; i++)
            {
                i = QuoteEnd(s, i);
                if (s[i] == '(')
                {
                    depth++;
                }
                else if (s[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            throw new SqlError(102, "Incorrect syntax: unbalanced parentheses.");
        }

        /// <summary>
        /// The text without its -- and /* */ comments.
        /// </summary>
        public static string WithoutComments(string text)
        {
            var literals = new List<string>();
            return Unmask(Mask(text, literals), literals);
        }

        /// <summary>
        /// The same text with everything inside parentheses, and inside brackets and quotes, blanked
        /// out, so that indexes found in it are the top-level ones of the original.
        /// </summary>
        private static string Flatten(string s)
        {
            char[] chars = s.ToCharArray();
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                int end = QuoteEnd(s, i);
                if (end > i || depth > 0 && s[i] != '(' && s[i] != ')')
                {
                    for (int j = depth > 0 || end == i ? i : i + 1; j <= end - (depth > 0 ? 0 : 1); j++)
                    {
                        chars[j] = ' ';
                    }
                    i = end;
                    continue;
                }
                if (s[i] == '(')
                {
                    chars[i] = depth++ > 0 ? ' ' : '(';
                }
                else if (s[i] == ')')
                {
                    chars[i] = --depth > 0 ? ' ' : ')';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Where a quoted part ('...', [...] or "...") that starts at i ends; i itself otherwise.
        /// </summary>
        private static int QuoteEnd(string s, int i)
        {
            char open = s[i];
            char close = open == '[' ? ']' : open;
            if (open != '\'' && open != '"' && open != '[')
            {
                return i;
            }
            int j = i + 1;
            while (j < s.Length && (s[j] != close || (open == '\'' && j + 1 < s.Length && s[j + 1] == '\'' && ++j > 0)))
            {
                j++;
            }
            return Math.Min(j, s.Length - 1);
        }

        /// <summary>
        /// Where the SELECT that goes on at from ends: at the parenthesis that closes around it, or
        /// at the end of the statement.
        /// </summary>
        private static int EndOfSelect(string s, int from)
        {
            int depth = 0;
            for (int i = from; i < s.Length; i++)
            {
                i = QuoteEnd(s, i);
                if (s[i] == '(')
                {
                    depth++;
                }
                else if (s[i] == ')' && depth-- == 0)
                {
                    return i;
                }
            }
            return s.Length;
        }

        private static string ExpressionType(string item, Func<string, string> columnType)
        {
            string e = item;
            Match alias = Regex.Match(Flatten(e), @"\s+AS\s+(\w+|\[\s*\]|""\s*"")\s*$", I);
            if (alias.Success)
            {
                e = e.Substring(0, alias.Index).Trim();
            }
            while (e.StartsWith("(") && CloseParen(e, 0) == e.Length - 1)
            {
                e = e.Substring(1, e.Length - 2).Trim();
            }
            Match call = Regex.Match(e, @"^(\w+)\s*\(", I);
            if (call.Success && CloseParen(e, call.Length - 1) == e.Length - 1)
            {
                string inner = e.Substring(call.Length, e.Length - call.Length - 1);
                switch (call.Groups[1].Value.ToUpperInvariant())
                {
                    case "CAST":
                        MatchCollection target = Regex.Matches(Flatten(inner), @"\sAS\s+(\w+)", I);
                        return target.Count > 0 ? target[target.Count - 1].Groups[1].Value : null;
                    case "COUNT":
                        return "INT";
                    case "MAX":
                    case "SUM":
                    case "AVG":
                    case "IFNULL":
                        return ExpressionType(SplitTopLevel(inner)[0].Trim(), columnType);
                    default:
                        return null;
                }
            }
            Match column = Regex.Match(e, @"^(?:\[?\w+\]?\.)?\[?(\w+)\]?$");
            if (column.Success)
            {
                return columnType(column.Groups[1].Value);
            }
            return Regex.IsMatch(e, @"^-?\d+$") ? "INT" : null;
        }

        /// <summary>
        /// Replaces each string literal by a numbered mark and leaves comments out.
        /// </summary>
        private static string Mask(string text, List<string> literals)
        {
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                string rest = text.Substring(i, Math.Min(2, text.Length - i));
                if (rest == "--" || rest == "/*")
                {
                    int end = text.IndexOf(rest == "--" ? "\n" : "*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : rest == "--" ? end - 1 : end + 1;
                    continue;
                }
                if (text[i] != '\'')
                {
                    result.Append(text[i]);
                    continue;
                }
                int close = QuoteEnd(text, i);
                literals.Add(text.Substring(i, close - i + 1));
                result.Append('\u0001').Append(literals.Count - 1).Append('\u0002');
                i = close;
            }
            return result.ToString();
        }

        private static string Unmask(string text, List<string> literals)
        {
            return Regex.Replace(text, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
        }
    }
}
