// Stands in for the WIQL engine of a TFS server, which no registry serves and which cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// The WIQL the work item query specifications send, parsed once and run over work item fields:
    /// SELECT field, ... FROM WorkItems [WHERE condition AND condition ...]. Each condition compares
    /// a field ([System.State] or System.State) by =, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;= with an
    /// @parameter of the context or a literal ('text', a number, a date as 'text'). Dates compare as
    /// dates, numbers as numbers, text without case. Anything else gives ValidationException.
    /// </summary>
    internal sealed class WiqlQuery
    {
        internal static readonly string[] SystemFields =
        {
            "System.Id", "System.Rev", "System.TeamProject", "System.WorkItemType", "System.State",
            "System.Reason", "System.Title", "System.AssignedTo", "System.CreatedDate", "System.CreatedBy",
            "System.ChangedDate", "System.ChangedBy", "System.AreaPath", "System.IterationPath",
            "System.Description", "System.Tags"
        };

        private static readonly string[] Comparisons = { "=", "<>", "<", ">", "<=", ">=" };

        /// <summary>
        /// One token after optional white space: a [field], a 'text', a number, an @parameter, a word
        /// (keyword or bare field), a comparison or a comma.
        /// </summary>
        private static readonly Regex TokenPattern = new Regex(@"\G\s*(\[[^\]]*\]|'[^']*'|\d+(?:\.\d+)?|@\w+|[A-Za-z_][\w.]*|<>|<=|>=|[=<>,])");

        private readonly IDictionary context;
        private readonly ISet<string> knownFields;
        private readonly List<string> tokens = new List<string>();
        private readonly List<Func<IDictionary<string, string>, bool>> conditions = new List<Func<IDictionary<string, string>, bool>>();
        private int next;

        /// <summary>
        /// Parses the query; ValidationException for text outside the served WIQL, unknown fields or
        /// parameters, and values that do not fit their field.
        /// </summary>
        internal WiqlQuery(string wiql, IDictionary context, ISet<string> knownFields)
        {
            this.context = context;
            this.knownFields = knownFields;
            Tokenize(wiql);
            Expect("SELECT");
            do
            {
                ReadField();
            }
            while (Take(","));
            Expect("FROM");
            Expect("WorkItems");
            if (Take("WHERE"))
            {
                do
                {
                    conditions.Add(ReadCondition());
                }
                while (Take("AND"));
            }
            if (next < tokens.Count)
            {
                throw Error("unexpected '" + tokens[next] + "'");
            }
        }

        /// <summary>
        /// Whether a work item meets every condition.
        /// </summary>
        internal bool Matches(IDictionary<string, string> item)
        {
            return conditions.All(condition => condition(item));
        }

        /// <summary>
        /// A field value from the data file as its type: DateTime (UTC) for fields named *Date,
        /// double for System.Id and System.Rev, else the text.
        /// </summary>
        internal static object ValueOf(string field, string raw)
        {
            try
            {
                if (IsDate(field))
                {
                    return DateTime.Parse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                }
                if (IsNumber(field))
                {
                    return double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                throw new InvalidDataException(TfsDataFile.FilePath + ": " + field + " has the value '" + raw + "', which is not a " + (IsDate(field) ? "date." : "number."));
            }
            return raw;
        }

        private static bool IsDate(string field)
        {
            return field.EndsWith("Date", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(string field)
        {
            return string.Equals(field, "System.Id", StringComparison.OrdinalIgnoreCase)
                || string.Equals(field, "System.Rev", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads field, comparison and value, and returns the test of an item against them.
        /// </summary>
        private Func<IDictionary<string, string>, bool> ReadCondition()
        {
            var field = ReadField();
            var comparison = Read();
            if (!Comparisons.Contains(comparison))
            {
                throw Error("comparison operator expected instead of '" + comparison + "'");
            }
            var operand = ReadValueFor(field);
            return item => Compare(item, field, comparison, operand);
        }

        private static bool Compare(IDictionary<string, string> item, string field, string comparison, object operand)
        {
            string raw;
            if (!item.TryGetValue(field, out raw) || raw.Length == 0)
            {
                // An empty field equals only the empty text, and differs from every other value.
                var empty = Equals(operand, string.Empty);
                return comparison == "=" ? empty : comparison == "<>" && !empty;
            }
            var value = ValueOf(field, raw);
            var order = value is string
                ? string.Compare((string)value, (string)operand, StringComparison.OrdinalIgnoreCase)
                : ((IComparable)value).CompareTo(operand);
            switch (comparison)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        /// <summary>
        /// Reads a field name; ValidationException when the collection has no such field.
        /// </summary>
        private string ReadField()
        {
            var token = Read();
            var field = token.StartsWith("[") ? token.Substring(1, token.Length - 2) : token;
            if (!knownFields.Contains(field))
            {
                throw Error("TF51005: The query references a field that does not exist: " + token);
            }
            return field;
        }

        /// <summary>
        /// Reads a literal or @parameter and converts it to the field's type: DateTime (UTC),
        /// double or text.
        /// </summary>
        private object ReadValueFor(string field)
        {
            var token = Read();
            object value;
            if (token.StartsWith("'"))
            {
                value = token.Substring(1, token.Length - 2);
            }
            else if (char.IsDigit(token[0]))
            {
                value = token;
            }
            else if (token.StartsWith("@"))
            {
                value = ParameterValue(token.Substring(1));
            }
            else
            {
                throw Error("value expected instead of '" + token + "'");
            }
            if (IsDate(field))
            {
                DateTime date;
                if (value is DateTime)
                {
                    // Unspecified times are local, as the real client takes them.
                    return ((DateTime)value).ToUniversalTime();
                }
                if (value is string && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out date))
                {
                    return date;
                }
                throw Error(token + " is not a date, which " + field + " needs");
            }
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (IsNumber(field))
            {
                double number;
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw Error(token + " is not a number, which " + field + " needs");
                }
                return number;
            }
            return text;
        }

        /// <summary>
        /// The value of a context entry, its name compared without case.
        /// </summary>
        private object ParameterValue(string name)
        {
            if (context != null)
            {
                foreach (DictionaryEntry entry in context)
                {
                    if (string.Equals(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return entry.Value;
                    }
                }
            }
            throw Error("TF51011: The specified macro does not exist: @" + name);
        }

        private void Tokenize(string wiql)
        {
            var position = 0;
            var match = TokenPattern.Match(wiql);
            while (match.Success)
            {
                tokens.Add(match.Groups[1].Value);
                position = match.Index + match.Length;
                match = TokenPattern.Match(wiql, position);
            }
            if (wiql.Substring(position).Trim().Length > 0)
            {
                throw Error("unexpected text at '" + wiql.Substring(position).Trim() + "'");
            }
        }

        private string Read()
        {
            if (next >= tokens.Count)
            {
                throw Error("unexpected end of query");
            }
            return tokens[next++];
        }

        private bool Take(string word)
        {
            if (next < tokens.Count && string.Equals(tokens[next], word, StringComparison.OrdinalIgnoreCase))
            {
                next++;
                return true;
            }
            return false;
        }

        private void Expect(string word)
        {
            if (!Take(word))
            {
                throw Error(word + " expected");
            }
        }

        private static ValidationException Error(string message)
        {
            return new ValidationException("Invalid WIQL: " + message + ".");
        }
    }
}
