// Stands in for the WIQL engine of a TFS server, which no registry serves and which cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// The WIQL subset the stand-in serves, parsed once and run over work item fields:
    /// SELECT field, ... FROM WorkItems [WHERE condition] [ORDER BY field [ASC|DESC], ...].
    /// Conditions are joined by AND / OR (AND binds tighter) and grouped by parentheses; each
    /// compares a field ([System.State], [State], System.State) with a literal ('text', "text", a
    /// number, a date as quoted text) or an @parameter of the context (@Today, with an optional
    /// + or - days, when the context has no "today"), by =, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=,
    /// [NOT] IN (v, ...), [NOT] CONTAINS 'text' or UNDER 'path'. Keywords and text compare without
    /// case. Anything else gives ValidationException.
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

        private static readonly string[] Keywords =
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "IN", "CONTAINS", "UNDER", "ORDER", "BY", "ASC",
            "DESC", "ASOF", "EVER"
        };

        private static readonly string[] Comparisons = { "=", "<>", "<", ">", "<=", ">=" };

        private enum TokenKind
        {
            Word,
            Field,
            Text,
            Number,
            Parameter,
            Symbol,
            End
        }

        private sealed class Token
        {
            public TokenKind Kind;
            public string Text;
            public int Position;
        }

        private readonly List<Token> tokens;
        private readonly IDictionary context;
        private readonly bool dayPrecision;
        private readonly ISet<string> knownFields;
        private readonly List<KeyValuePair<string, bool>> orderBy = new List<KeyValuePair<string, bool>>();
        private readonly Func<IDictionary<string, string>, bool> condition = item => true;
        private int next;

        /// <summary>
        /// Parses the query; ValidationException for text outside the subset, unknown fields or
        /// parameters, and literals that do not fit their field.
        /// </summary>
        internal WiqlQuery(string wiql, IDictionary context, bool dayPrecision, ISet<string> knownFields)
        {
            this.context = context;
            this.dayPrecision = dayPrecision;
            this.knownFields = knownFields;
            tokens = Tokenize(wiql);
            ExpectWord("SELECT");
            do
            {
                ParseField();
            }
            while (TakeSymbol(","));
            ExpectWord("FROM");
            ExpectWord("WorkItems");
            if (TakeWord("WHERE"))
            {
                condition = ParseOr();
            }
            if (TakeWord("ORDER"))
            {
                ExpectWord("BY");
                do
                {
                    var field = ParseField();
                    var descending = TakeWord("DESC");
                    if (!descending)
                    {
                        TakeWord("ASC");
                    }
                    orderBy.Add(new KeyValuePair<string, bool>(field, descending));
                }
                while (TakeSymbol(","));
            }
            if (Peek().Kind != TokenKind.End)
            {
                throw Error("unexpected '" + Peek().Text + "'", Peek());
            }
        }

        /// <summary>
        /// The items that meet the condition, sorted by the ORDER BY fields and then by id.
        /// </summary>
        internal List<IDictionary<string, string>> Run(IEnumerable<IDictionary<string, string>> items)
        {
            var keys = new List<KeyValuePair<string, bool>>(orderBy);
            keys.Add(new KeyValuePair<string, bool>("System.Id", false));
            var comparer = Comparer<IDictionary<string, string>>.Create((a, b) =>
            {
                foreach (var key in keys)
                {
                    var order = CompareFields(key.Key, a, b);
                    if (order != 0)
                    {
                        return key.Value ? -order : order;
                    }
                }
                return 0;
            });
            return items.Where(condition).OrderBy(item => item, comparer).ToList();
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

        private int CompareFields(string field, IDictionary<string, string> a, IDictionary<string, string> b)
        {
            string rawA, rawB;
            a.TryGetValue(field, out rawA);
            b.TryGetValue(field, out rawB);
            var emptyA = string.IsNullOrEmpty(rawA);
            var emptyB = string.IsNullOrEmpty(rawB);
            if (emptyA || emptyB)
            {
                // Items without the field sort first.
                return emptyB.CompareTo(emptyA);
            }
            return CompareValues(ValueOf(field, rawA), ValueOf(field, rawB));
        }

        private int CompareValues(object a, object b)
        {
            if (a is DateTime)
            {
                var dateA = (DateTime)a;
                var dateB = (DateTime)b;
                return dayPrecision ? dateA.ToLocalTime().Date.CompareTo(dateB.ToLocalTime().Date) : dateA.CompareTo(dateB);
            }
            if (a is double)
            {
                return ((double)a).CompareTo((double)b);
            }
            double numberA, numberB;
            if (double.TryParse((string)a, NumberStyles.Float, CultureInfo.InvariantCulture, out numberA)
                && double.TryParse((string)b, NumberStyles.Float, CultureInfo.InvariantCulture, out numberB))
            {
                return numberA.CompareTo(numberB);
            }
            return string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
        }

        private Func<IDictionary<string, string>, bool> ParseOr()
        {
            var left = ParseAnd();
            while (TakeWord("OR"))
            {
                var first = left;
                var second = ParseAnd();
                left = item => first(item) || second(item);
            }
            return left;
        }

        private Func<IDictionary<string, string>, bool> ParseAnd()
        {
            var left = ParsePrimary();
            while (TakeWord("AND"))
            {
                var first = left;
                var second = ParsePrimary();
                left = item => first(item) && second(item);
            }
            return left;
        }

        private Func<IDictionary<string, string>, bool> ParsePrimary()
        {
            if (TakeSymbol("("))
            {
                var inner = ParseOr();
                ExpectSymbol(")");
                return inner;
            }
            return ParseCondition();
        }

        private Func<IDictionary<string, string>, bool> ParseCondition()
        {
            var field = ParseField();
            var negate = TakeWord("NOT");
            if (TakeWord("IN"))
            {
                ExpectSymbol("(");
                var values = new List<object>();
                do
                {
                    values.Add(ParseValueFor(field));
                }
                while (TakeSymbol(","));
                ExpectSymbol(")");
                return item => values.Any(value => Matches(field, "=", item, value)) != negate;
            }
            if (TakeWord("CONTAINS"))
            {
                var text = ParseTextFor(field);
                return item => (Raw(item, field) ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 != negate;
            }
            if (negate)
            {
                throw Error("IN or CONTAINS expected after NOT", Peek());
            }
            if (TakeWord("UNDER"))
            {
                var path = ParseTextFor(field).TrimEnd('\\');
                return item =>
                {
                    var raw = Raw(item, field) ?? string.Empty;
                    return string.Equals(raw, path, StringComparison.OrdinalIgnoreCase)
                        || raw.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase);
                };
            }
            var token = Peek();
            if (token.Kind != TokenKind.Symbol || !Comparisons.Contains(token.Text))
            {
                throw Error("comparison operator expected", token);
            }
            next++;
            var operand = ParseValueFor(field);
            return item => Matches(field, token.Text, item, operand);
        }

        private bool Matches(string field, string op, IDictionary<string, string> item, object operand)
        {
            var raw = Raw(item, field);
            if (string.IsNullOrEmpty(raw))
            {
                // An empty field equals only the empty text, and differs from every other value.
                var empty = operand is string && ((string)operand).Length == 0;
                return op == "=" ? empty : op == "<>" && !empty;
            }
            var order = CompareValues(ValueOf(field, raw), operand);
            switch (op)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        private static string Raw(IDictionary<string, string> item, string field)
        {
            string raw;
            return item.TryGetValue(field, out raw) ? raw : null;
        }

        /// <summary>
        /// Reads a field name and returns its reference name; ValidationException when unknown.
        /// </summary>
        private string ParseField()
        {
            var token = Peek();
            if (token.Kind != TokenKind.Field && (token.Kind != TokenKind.Word || IsKeyword(token.Text)))
            {
                throw Error("field name expected", token);
            }
            next++;
            var reference = TfsDataFile.FieldReference(token.Text);
            if (!knownFields.Contains(reference))
            {
                throw Error("TF51005: The query references a field that does not exist: " + token.Text, token);
            }
            return reference;
        }

        private string ParseTextFor(string field)
        {
            var token = Peek();
            var value = ParseValueFor(field);
            if (!(value is string))
            {
                throw Error(field + " is not a text field", token);
            }
            return (string)value;
        }

        /// <summary>
        /// Reads a literal or @parameter and converts it to the field's type.
        /// </summary>
        private object ParseValueFor(string field)
        {
            var token = Peek();
            var value = ParseValue();
            if (IsDate(field))
            {
                if (value is DateTime)
                {
                    // Unspecified times are local, as the real client takes them.
                    return ((DateTime)value).ToUniversalTime();
                }
                DateTime date;
                if (value is string && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out date))
                {
                    return date;
                }
                throw Error("'" + token.Text + "' is not a date, which " + field + " needs", token);
            }
            if (IsNumber(field))
            {
                double number;
                if (value is double)
                {
                    return value;
                }
                if (value is string && double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
                throw Error("'" + token.Text + "' is not a number, which " + field + " needs", token);
            }
            if (value is DateTime)
            {
                throw Error("a date cannot be compared with the text field " + field, token);
            }
            return value is double ? ((double)value).ToString(CultureInfo.InvariantCulture) : value;
        }

        /// <summary>
        /// A literal as text or double, or a parameter's value as DateTime, double or text.
        /// </summary>
        private object ParseValue()
        {
            var token = Peek();
            next++;
            switch (token.Kind)
            {
                case TokenKind.Text:
                    return token.Text;
                case TokenKind.Number:
                    return double.Parse(token.Text, CultureInfo.InvariantCulture);
                case TokenKind.Symbol:
                    if (token.Text == "-" && Peek().Kind == TokenKind.Number)
                    {
                        return -(double)ParseValue();
                    }
                    break;
                case TokenKind.Parameter:
                    var value = ResolveParameter(token);
                    if (value is DateTime && (Peek().Text == "+" || Peek().Text == "-") && Peek().Kind == TokenKind.Symbol)
                    {
                        var sign = Peek().Text == "-" ? -1 : 1;
                        next++;
                        var days = Peek();
                        if (days.Kind != TokenKind.Number)
                        {
                            throw Error("number of days expected", days);
                        }
                        next++;
                        value = ((DateTime)value).AddDays(sign * double.Parse(days.Text, CultureInfo.InvariantCulture));
                    }
                    return value;
            }
            throw Error("value expected", token);
        }

        private object ResolveParameter(Token token)
        {
            if (context != null)
            {
                foreach (DictionaryEntry entry in context)
                {
                    if (string.Equals(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), token.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        var value = entry.Value;
                        if (value == null)
                        {
                            return string.Empty;
                        }
                        if (value is DateTime)
                        {
                            return value;
                        }
                        if (value is int || value is long || value is short || value is byte || value is double || value is float || value is decimal)
                        {
                            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        }
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                }
            }
            if (string.Equals(token.Text, "today", StringComparison.OrdinalIgnoreCase))
            {
                return DateTime.Today;
            }
            throw Error("TF51011: The specified macro does not exist: @" + token.Text, token);
        }

        private static bool IsKeyword(string word)
        {
            return Keywords.Contains(word, StringComparer.OrdinalIgnoreCase);
        }

        private Token Peek()
        {
            return tokens[next];
        }

        private bool TakeWord(string word)
        {
            if (Peek().Kind == TokenKind.Word && string.Equals(Peek().Text, word, StringComparison.OrdinalIgnoreCase))
            {
                next++;
                return true;
            }
            return false;
        }

        private bool TakeSymbol(string symbol)
        {
            if (Peek().Kind == TokenKind.Symbol && Peek().Text == symbol)
            {
                next++;
                return true;
            }
            return false;
        }

        private void ExpectWord(string word)
        {
            if (!TakeWord(word))
            {
                throw Error(word + " expected", Peek());
            }
        }

        private void ExpectSymbol(string symbol)
        {
            if (!TakeSymbol(symbol))
            {
                throw Error("'" + symbol + "' expected", Peek());
            }
        }

        private static ValidationException Error(string message, Token token)
        {
            return new ValidationException("Invalid WIQL: " + message + " (at position " + token.Position + ").");
        }

        private static List<Token> Tokenize(string wiql)
        {
            var result = new List<Token>();
            var position = 0;
            while (true)
            {
                while (position < wiql.Length && char.IsWhiteSpace(wiql[position]))
                {
                    position++;
                }
                var start = position;
                if (position >= wiql.Length)
                {
                    result.Add(new Token { Kind = TokenKind.End, Text = "end of query", Position = start });
                    return result;
                }
                var c = wiql[position];
                var token = new Token { Position = start };
                if (c == '[')
                {
                    var close = wiql.IndexOf(']', position);
                    if (close < 0)
                    {
                        throw Error("']' expected", token);
                    }
                    token.Kind = TokenKind.Field;
                    token.Text = wiql.Substring(position + 1, close - position - 1);
                    position = close + 1;
                }
                else if (c == '\'' || c == '"')
                {
                    // A quote inside the literal is written twice.
                    var text = new System.Text.StringBuilder();
                    position++;
                    while (true)
                    {
                        if (position >= wiql.Length)
                        {
                            throw Error("unterminated text literal", token);
                        }
                        if (wiql[position] == c)
                        {
                            if (position + 1 < wiql.Length && wiql[position + 1] == c)
                            {
                                text.Append(c);
                                position += 2;
                                continue;
                            }
                            position++;
                            break;
                        }
                        text.Append(wiql[position++]);
                    }
                    token.Kind = TokenKind.Text;
                    token.Text = text.ToString();
                }
                else if (char.IsDigit(c))
                {
                    while (position < wiql.Length && (char.IsDigit(wiql[position]) || wiql[position] == '.'))
                    {
                        position++;
                    }
                    token.Kind = TokenKind.Number;
                    token.Text = wiql.Substring(start, position - start);
                }
                else if (c == '@' || char.IsLetter(c) || c == '_')
                {
                    position++;
                    while (position < wiql.Length && (char.IsLetterOrDigit(wiql[position]) || wiql[position] == '_' || (c != '@' && wiql[position] == '.')))
                    {
                        position++;
                    }
                    token.Kind = c == '@' ? TokenKind.Parameter : TokenKind.Word;
                    token.Text = wiql.Substring(c == '@' ? start + 1 : start, position - start - (c == '@' ? 1 : 0));
                    if (token.Text.Length == 0)
                    {
                        throw Error("parameter name expected after '@'", token);
                    }
                }
                else
                {
                    var two = position + 1 < wiql.Length ? wiql.Substring(position, 2) : string.Empty;
                    token.Kind = TokenKind.Symbol;
                    if (two == "<>" || two == "<=" || two == ">=")
                    {
                        token.Text = two;
                    }
                    else if ("=<>(),+-".IndexOf(c) >= 0)
                    {
                        token.Text = c.ToString();
                    }
                    else
                    {
                        throw Error("unexpected character '" + c + "'", token);
                    }
                    position += token.Text.Length;
                }
                result.Add(token);
            }
        }
    }
}
