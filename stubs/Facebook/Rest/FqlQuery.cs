// Stand-in for the social network's FQL server: evaluates
//   SELECT col, ... FROM table [WHERE condition]
// over the stand-in's data (see SocialNetwork): the syntax the engine's queries use. Conditions: =, >,
// IN (values), IN (SELECT ...), AND, OR, parentheses; values in '...' or "..." (backslash escapes) and
// whole numbers. Numbers compare as numbers, other values as text.
// The answer is <fql_query_response> holding one element per row, named after the table, with one
// child element per selected column the row has.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Facebook.Utility;

namespace Facebook.Rest
{
    internal class FqlQuery
    {
        private static readonly Regex tokenPattern = new Regex(
            @"'(?:\\.|[^'\\])*'|""(?:\\.|[^""\\])*""|-?\d+|\w+|\S");

        private readonly XElement root;
        private readonly List<string> tokens;
        private int position;

        private FqlQuery(XElement root, string query)
        {
            this.root = root;
            tokens = tokenPattern.Matches(query).Cast<Match>().Select(m => m.Value).ToList();
        }

        public static string Answer(XElement root, string query)
        {
            FqlQuery parser = new FqlQuery(root, query);
            string table;
            List<string> columns;
            List<XElement> rows = parser.Select(out table, out columns);
            if (parser.position < parser.tokens.Count)
            {
                throw parser.Error();
            }
            XElement answer = new XElement("fql_query_response", new XAttribute("list", "true"));
            foreach (XElement row in rows)
            {
                answer.Add(new XElement(table, columns.Select(n => SocialNetwork.Answer(row, n))));
            }
            return answer.ToString();
        }

        /// <summary>
        /// Only SELECT, FROM and WHERE are parsed. ORDER BY, LIMIT or a function such as now(),
        /// which the real FQL accepts, leaves tokens unread after the condition, so Answer throws
        /// error 601 here.
        /// </summary>
        private List<XElement> Select(out string table, out List<string> columns)
        {
            Expect("SELECT");
            columns = new List<string>();
            while (!IsKeyword(Peek(), "FROM"))
            {
                if (columns.Count > 0)
                {
                    Expect(",");
                }
                columns.Add(Name());
            }
            Expect("FROM");
            table = Name();
            Func<XElement, bool> condition = r => true;
            if (Accept("WHERE"))
            {
                condition = Or();
            }
            return SocialNetwork.Rows(root, table).Where(condition).ToList();
        }

        private Func<XElement, bool> Or()
        {
            Func<XElement, bool> left = And();
            while (Accept("OR"))
            {
                Func<XElement, bool> first = left, second = And();
                left = r => first(r) || second(r);
            }
            return left;
        }

        private Func<XElement, bool> And()
        {
            Func<XElement, bool> left = Condition();
            while (Accept("AND"))
            {
                Func<XElement, bool> first = left, second = Condition();
                left = r => first(r) && second(r);
            }
            return left;
        }

        private Func<XElement, bool> Condition()
        {
            if (Accept("("))
            {
                Func<XElement, bool> inner = Or();
                Expect(")");
                return inner;
            }
            Func<XElement, string> left = Value();
            if (Accept("IN"))
            {
                HashSet<string> values = InList();
                return r => left(r) != null && values.Contains(left(r));
            }
            bool greater = Accept(">");
            if (!greater)
            {
                Expect("=");
            }
            Func<XElement, string> right = Value();
            return r => left(r) != null && right(r) != null && (greater ? Compare(left(r), right(r)) > 0 : Compare(left(r), right(r)) == 0);
        }

        // The values of "(v1, v2, ...)" or of the first column of "(SELECT ...)".
        private HashSet<string> InList()
        {
            Expect("(");
            HashSet<string> values = new HashSet<string>();
            if (IsKeyword(Peek(), "SELECT"))
            {
                string table;
                List<string> columns;
                List<XElement> rows = Select(out table, out columns);
                if (columns.Count != 1)
                {
                    throw Error();
                }
                values.UnionWith(rows.Select(r => SocialNetwork.Column(r, columns[0])).Where(v => v != null));
            }
            else
            {
                do
                {
                    values.Add(Value()(null));
                }
                while (Accept(","));
            }
            Expect(")");
            return values;
        }

        // A constant (the row is not read) or a column of the row.
        private Func<XElement, string> Value()
        {
            string token = Next();
            if (token[0] == '\'' || token[0] == '"')
            {
                string text = Regex.Replace(token.Substring(1, token.Length - 2), @"\\(.)", "$1");
                return r => text;
            }
            if (char.IsDigit(token[0]) || token[0] == '-')
            {
                return r => token;
            }
            CheckName(token);
            return r => SocialNetwork.Column(r, token);
        }

        private static int Compare(string a, string b)
        {
            decimal x, y;
            if (decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out x) &&
                decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out y))
            {
                return x.CompareTo(y);
            }
            return string.CompareOrdinal(a, b);
        }

        private string Name()
        {
            return CheckName(Next());
        }

        private string CheckName(string token)
        {
            if (!char.IsLetter(token[0]) && token[0] != '_')
            {
                throw Error();
            }
            return token;
        }

        private string Peek()
        {
            return position < tokens.Count ? tokens[position] : string.Empty;
        }

        private string Next()
        {
            if (position >= tokens.Count)
            {
                throw Error();
            }
            return tokens[position++];
        }

        private bool Accept(string keyword)
        {
            if (IsKeyword(Peek(), keyword))
            {
                position++;
                return true;
            }
            return false;
        }

        private void Expect(string keyword)
        {
            if (!Accept(keyword))
            {
                throw Error();
            }
        }

        private static bool IsKeyword(string token, string keyword)
        {
            return string.Equals(token, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private FacebookException Error()
        {
            return new FacebookException("Parser error: unexpected '" + Peek() + "' at token " + (position + 1) + ".", 601);
        }
    }
}
