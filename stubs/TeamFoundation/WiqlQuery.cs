// Stands in for the WIQL engine of a TFS server, which no registry serves and which cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// The WIQL the work item query specifications send, parsed once and run over work item fields:
    /// SELECT field, ... FROM WorkItems [WHERE condition AND condition ...]. Each condition compares
    /// a field ([System.State] or System.State) by = or &gt; with an @parameter of the context or a
    /// 'text' literal. Dates compare as dates, text without case. Anything else gives ValidationException.
    /// </summary>
    internal sealed class WiqlQuery
    {
        internal static readonly string[] SystemFields =
        {
            "System.Id", "System.TeamProject", "System.WorkItemType", "System.State", "System.ChangedDate"
        };

        private static readonly string[] Comparisons = { "=", ">" };

        /// <summary>
        /// One token after optional white space: a [field], a 'text', an @parameter, a word (keyword
        /// or bare field), a comparison or a comma.
        /// </summary>
        private static readonly Regex TokenPattern = new Regex(@"\G\s*(\[[^\]]*\]|'[^']*'|@\w+|[A-Za-z_][\w.]*|[=>,])");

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
        /// A field value from the data file as its type: DateTime (UTC) for fields named *Date, else
        /// the text.
        /// </summary>
        internal static object ValueOf(string field, string raw)
        {
            if (IsDate(field))
            {
                return DateTime.Parse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            }
            return raw;
        }

        private static bool IsDate(string field)
        {
            return field.EndsWith("Date", StringComparison.OrdinalIgnoreCase);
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
                // An empty field equals only the empty text, and is greater than nothing.
                return comparison == "=" && Equals(operand, string.Empty);
            }
            var value = ValueOf(field, raw);
            var order = value is string
                ? string.Compare((string)value, (string)operand, StringComparison.OrdinalIgnoreCase)
                : ((IComparable)value).CompareTo(operand);
            return comparison == "=" ? order == 0 : order > 0;
        }

        /// <summary>
        /// Reads a field name; ValidationException when it is not one of the served fields.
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
        /// Reads a 'text' or @parameter and converts it to the field's type: DateTime (UTC) from a
        /// DateTime parameter, or text.
        /// </summary>
        private object ReadValueFor(string field)
        {
            var token = Read();
            object value;
            if (token.StartsWith("'"))
            {
                value = token.Substring(1, token.Length - 2);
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
                if (value is DateTime)
                {
                    // Unspecified times are local, as the real client takes them.
                    return ((DateTime)value).ToUniversalTime();
                }
                throw Error(token + " is not a date, which " + field + " needs");
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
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
