// Stand-in for WiX's Burn engine, used to run the bootstrapper application on a machine without Burn.
// A small evaluator for Burn conditions: variables, numbers, versions (v1.2.3), quoted strings,
// = <> < > <= >= (a leading ~ compares strings case-insensitively), AND, OR, NOT and parentheses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BurnHost
{
    internal sealed class ConditionEvaluator
    {
        /// <summary>
        /// Only = &lt;&gt; &lt; &gt; &lt;= &gt;= are recognized, each with an optional ~. Burn also
        /// accepts &gt;&lt; , &lt;&lt; and &gt;&gt;. This tokenizer splits those into two operator
        /// tokens, so a condition using them fails to parse and evaluates to false.
        /// </summary>
        private static readonly Regex Token = new Regex(@"\G\s*(""[^""]*""|[()]|~?(<>|<=|>=|=|<|>)|[^\s()""~=<>]+)\s*");
        private readonly Func<string, object> _lookup;
        private List<string> _tokens;
        private int _position;

        public ConditionEvaluator(Func<string, object> lookup)
        {
            _lookup = lookup;
        }

        /// <summary>Evaluates the condition; an empty condition is true, a malformed one throws FormatException.</summary>
        public bool Evaluate(string condition)
        {
            condition = condition ?? string.Empty;
            var matches = Token.Matches(condition).Cast<Match>().ToList();
            if (matches.Sum(m => m.Length) != condition.Length && condition.Trim().Length > 0)
            {
                throw new FormatException("Cannot read the condition.");
            }
            _tokens = matches.Select(m => m.Groups[1].Value).ToList();
            _position = 0;
            bool result = _tokens.Count == 0 || ParseOr();
            if (_position != _tokens.Count)
            {
                throw new FormatException("Unexpected '" + _tokens[_position] + "' in condition.");
            }
            return result;
        }

        private string Peek => _position < _tokens.Count ? _tokens[_position] : null;

        private bool Accept(string keyword)
        {
            bool found = string.Equals(Peek, keyword, StringComparison.OrdinalIgnoreCase);
            _position += found ? 1 : 0;
            return found;
        }

        private bool ParseOr()
        {
            bool value = ParseAnd();
            while (Accept("OR"))
            {
                value = ParseAnd() | value;
            }
            return value;
        }

        private bool ParseAnd()
        {
            bool value = ParseNot();
            while (Accept("AND"))
            {
                value = ParseNot() & value;
            }
            return value;
        }

        private bool ParseNot()
        {
            if (Accept("NOT"))
            {
                return !ParseNot();
            }
            if (Accept("("))
            {
                bool value = ParseOr();
                return Accept(")") ? value : throw new FormatException("Missing ')' in condition.");
            }
            object left = ParseOperand();
            if (Peek == null || !IsOperator(Peek))
            {
                return left is long number ? number != 0 : left is string text ? text.Length != 0 : left != null;
            }
            string op = _tokens[_position++];
            return Compare(left, op, ParseOperand());
        }

        private object ParseOperand()
        {
            string token = Peek ?? throw new FormatException("Condition ends too early.");
            if (token == "(" || token == ")" || IsOperator(token) || new[] { "AND", "OR", "NOT" }.Contains(token.ToUpperInvariant()))
            {
                throw new FormatException("Unexpected '" + token + "' in condition.");
            }
            _position++;
            if (token[0] == '"')
            {
                return token.Substring(1, token.Length - 2);
            }
            if ((token[0] == 'v' || token[0] == 'V') && token.Length > 1 && char.IsDigit(token[1]))
            {
                return ParseVersion(token.Substring(1)) ?? throw new FormatException("Bad version '" + token + "'.");
            }
            return char.IsDigit(token[0]) || token[0] == '-' ? long.Parse(token) : _lookup(token);
        }

        private static bool IsOperator(string token) => "~=<>".IndexOf(token[0]) >= 0;

        private static bool Compare(object left, string op, object right)
        {
            bool ignoreCase = op.StartsWith("~");
            op = op.TrimStart('~');
            if (left == null || right == null)
            {
                return op == "<>" ? left != right : op == "=" && left == right;
            }
            int order;
            if ((left is Version || right is Version) && AsVersion(left) != null && AsVersion(right) != null)
            {
                order = AsVersion(left).CompareTo(AsVersion(right));
            }
            else if (AsNumber(left).HasValue && AsNumber(right).HasValue)
            {
                order = AsNumber(left).Value.CompareTo(AsNumber(right).Value);
            }
            else
            {
                order = string.Compare(Convert.ToString(left), Convert.ToString(right),
                    ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            }
            return op == "=" ? order == 0 : op == "<>" ? order != 0 : op == "<" ? order < 0
                : op == ">" ? order > 0 : op == "<=" ? order <= 0 : order >= 0;
        }

        private static long? AsNumber(object value)
        {
            return value is long number || long.TryParse(value as string, out number) ? number : (long?)null;
        }

        private static Version AsVersion(object value)
        {
            return value as Version ?? (value is long number ? Engine.UnpackVersion(number) : ParseVersion(((string)value).TrimStart('v', 'V')));
        }

        /// <summary>Parses 1 to 4 dot-separated parts of 0 to 65535; missing parts are 0.</summary>
        public static Version ParseVersion(string text)
        {
            var parts = text.Split('.').Select(p => int.TryParse(p, out int n) && n >= 0 && n <= 65535 ? n : -1).ToList();
            if (parts.Count > 4 || parts.Contains(-1))
            {
                return null;
            }
            parts.AddRange(Enumerable.Repeat(0, 4 - parts.Count));
            return new Version(parts[0], parts[1], parts[2], parts[3]);
        }
    }
}
