/*
 * Parses a small query language over UI Automation properties into an immutable tree of
 * conditions. The tree can test an element directly or turn into the matching UI Automation
 * Condition. Create hands the query to a one-shot Parser, which reads tokens on demand through
 * Next and builds the tree by recursive descent, with or binding loosest and not binding tightest.
 * Each comparison value is converted to the property's type at parse time, so matching is plain
 * object equality. ToString prints the tree back as a query, adding parentheses only where
 * precedence needs them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Automation;

namespace MS.Internal.Mita.Foundation
{
    /// <summary>
    /// A condition on UI Automation properties, written as a query:
    ///     @Property = value, joined with and, or, not and parentheses.
    /// A value is a quoted string ('...' or "..."), a number, true or false, a control type name
    /// (Button or ControlType.Button) or a placeholder {n} that takes the n-th argument of Create.
    /// Example: @ControlType = Button and not (@Name = 'OK' or @ProcessId = {0})
    /// </summary>
    public abstract class UICondition
    {
        /// <summary>
        /// Parses a query; throws UIQueryException when it is not a valid one.
        /// </summary>
        public static UICondition Create(string query, params object[] args)
        {
            // Each call builds a new Parser, because the parser keeps its position and current
            // token in fields.
            return new Parser(query, args).Parse();
        }

        /// <summary>
        /// The condition every element matches.
        /// </summary>
        public static UICondition True
        {
            get { return trueCondition; }
        }

        /// <summary>
        /// The condition no element matches.
        /// </summary>
        public static UICondition False
        {
            get { return falseCondition; }
        }

        /// <summary>
        /// A condition matched by the elements that match both this one and the other.
        /// </summary>
        public UICondition AndWith(UICondition condition)
        {
            // No simplification: combining with True still builds an and node, whose Matches tests
            // this condition first.
            return new Binary(this, condition, true);
        }

        /// <summary>
        /// The same condition as a UI Automation Condition (for a TreeWalker).
        /// </summary>
        public abstract Condition AutomationCondition { get; }

        /// <summary>
        /// Whether the element matches; reading a property of a gone element throws.
        /// </summary>
        internal abstract bool Matches(AutomationElement element);

        /// <summary>
        /// Binding strength for ToString: or 1, and 2, the rest 3.
        /// </summary>
        internal virtual int Precedence
        {
            get { return 3; }
        }

        #region Kinds of conditions

        private sealed class Constant : UICondition
        {
            public Constant(bool value)
            {
                this.value = value;
            }

            public override Condition AutomationCondition
            {
                get { return value ? Condition.TrueCondition : Condition.FalseCondition; }
            }

            internal override bool Matches(AutomationElement element)
            {
                return value;
            }

            public override string ToString()
            {
                return value ? "true" : "false";
            }

            private readonly bool value;
        }

        private sealed class Comparison : UICondition
        {
            public Comparison(UIProperty property, object value)
            {
                this.property = property;
                this.value = value;
            }

            public override Condition AutomationCondition
            {
                // The converted value goes straight into the PropertyCondition, which is why
                // ParseValue gives it the property's own type.
                get { return new PropertyCondition(property.AutomationProperty, value); }
            }

            internal override bool Matches(AutomationElement element)
            {
                // object.Equals needs the same runtime type on both sides: a boxed int 5 does not
                // equal a boxed long 5, so the value must already be converted.
                return object.Equals(element.GetCurrentPropertyValue(property.AutomationProperty), value);
            }

            public override string ToString()
            {
                string text;
                if (value is string)
                {
                    // Uses single quotes by default and switches to double quotes when the text
                    // contains a single quote, since query strings have no escapes. For it's, the
                    // output is "it's".
                    char quote = ((string)value).IndexOf('\'') < 0 ? '\'' : '"';
                    text = quote + (string)value + quote;
                }
                else if (value is bool)
                {
                    text = (bool)value ? "true" : "false";
                }
                else if (value is ControlType)
                {
                    text = ControlTypeName((ControlType)value);
                }
                else
                {
                    text = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                return "@" + property.Name + " = " + text;
            }

            private readonly UIProperty property;
            private readonly object value;
        }

        private sealed class Negation : UICondition
        {
            public Negation(UICondition operand)
            {
                this.operand = operand;
            }

            public override Condition AutomationCondition
            {
                get { return new NotCondition(operand.AutomationCondition); }
            }

            internal override bool Matches(AutomationElement element)
            {
                return !operand.Matches(element);
            }

            public override string ToString()
            {
                // Passing 3 wraps any and/or operand: not over an or prints as not (@A = 1 or @B =
                // 2), while a comparison or another not prints bare.
                return "not " + Wrap(operand, 3);
            }

            private readonly UICondition operand;
        }

        private sealed class Binary : UICondition
        {
            public Binary(UICondition left, UICondition right, bool isAnd)
            {
                this.left = left;
                this.right = right;
                this.isAnd = isAnd;
            }

            public override Condition AutomationCondition
            {
                get
                {
                    return isAnd
                        ? (Condition)new AndCondition(left.AutomationCondition, right.AutomationCondition)
                        : new OrCondition(left.AutomationCondition, right.AutomationCondition);
                }
            }

            internal override bool Matches(AutomationElement element)
            {
                // && and || short-circuit, so the right side is not evaluated, and its properties
                // not read, once the left side decides.
                return isAnd
                    ? left.Matches(element) && right.Matches(element)
                    : left.Matches(element) || right.Matches(element);
            }

            internal override int Precedence
            {
                get { return isAnd ? 2 : 1; }
            }

            public override string ToString()
            {
                // Each side is wrapped only when it binds looser than this node. An and under an
                // or prints bare, an or under an and gets parentheses, and a same-kind child
                // prints bare, which reads back with the same meaning because and and or are
                // associative.
                return Wrap(left, Precedence) + (isAnd ? " and " : " or ") + Wrap(right, Precedence);
            }

            private readonly UICondition left;
            private readonly UICondition right;
            private readonly bool isAnd;
        }

        private static string Wrap(UICondition condition, int precedence)
        {
            // Example: an or node has precedence 1, so under an and (2) it prints as (@A = 1 or @B
            // = 2).
            return condition.Precedence < precedence ? "(" + condition + ")" : condition.ToString();
        }

        #endregion

        #region Control type names

        private static string ControlTypeName(ControlType controlType)
        {
            // ProgrammaticName has the form ControlType.Button, so the text after the last dot is
            // Button; a name without a dot is returned unchanged.
            string name = controlType.ProgrammaticName;
            int dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(dot + 1);
        }

        /// <summary>
        /// The ControlType named Button, ControlType.Button or by its localized name, or null.
        /// </summary>
        private static ControlType FindControlType(string name)
        {
            // Reads ControlType's public static fields by reflection and skips any that are not
            // ControlType instances. It returns the first whose short, programmatic or localized
            // name matches ignoring case; the localized name follows the UI language.
            foreach (FieldInfo field in typeof(ControlType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                ControlType controlType = field.GetValue(null) as ControlType;
                if (controlType != null
                    && (string.Equals(ControlTypeName(controlType), name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(controlType.ProgrammaticName, name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(controlType.LocalizedControlType, name, StringComparison.OrdinalIgnoreCase)))
                {
                    return controlType;
                }
            }
            return null;
        }

        #endregion

        #region Parser

        /// <summary>
        /// Recursive descent over the query:
        ///     or := and ("or" and)*;  and := unary ("and" unary)*;
        ///     unary := "not" unary | "(" or ")" | "true" | "false" | "@" name "=" value
        /// </summary>
        private sealed class Parser
        {
            /// <summary>
            /// position, start, kind, text and argument hold the tokenizer state. Every parse
            /// method reads the current token and calls Next to consume it.
            /// </summary>
            public Parser(string query, object[] args)
            {
                this.query = query;
                this.args = args;
            }

            public UICondition Parse()
            {
                // Loads the first token, since every parse method expects the current token to be
                // read already.
                Next();
                UICondition condition = ParseOr();
                // Leftover input means the expression ended early; for @Name = 'a' 'b' the error
                // names b.
                if (kind != Token.End)
                {
                    throw Error("unexpected '" + text + "'");
                }
                return condition;
            }

            private UICondition ParseOr()
            {
                UICondition condition = ParseAnd();
                // Loops rather than recursing, so a or b or c builds ((a or b) or c), left to
                // right.
                while (IsWord("or"))
                {
                    Next();
                    condition = new Binary(condition, ParseAnd(), false);
                }
                return condition;
            }

            private UICondition ParseAnd()
            {
                // Each and operand comes from ParseUnary and each or operand from ParseAnd, so a
                // or b and c groups as a or (b and c).
                UICondition condition = ParseUnary();
                while (IsWord("and"))
                {
                    Next();
                    condition = new Binary(condition, ParseUnary(), true);
                }
                return condition;
            }

            private UICondition ParseUnary()
            {
                // Keywords match ignoring case, so NOT also negates. not takes a single unary, so
                // not a and b means (not a) and b.
                if (IsWord("not"))
                {
                    Next();
                    return new Negation(ParseUnary());
                }
                if (IsWord("true") || IsWord("false"))
                {
                    UICondition constant = IsWord("true") ? True : False;
                    Next();
                    return constant;
                }
                if (kind == Token.Symbol && text == "(")
                {
                    Next();
                    UICondition condition = ParseOr();
                    Expect(")");
                    return condition;
                }
                // When no other form fits, this reports the missing '@', for example "'@' expected
                // before 'Name'".
                Expect("@");
                if (kind != Token.Word)
                {
                    throw Error("a property name must follow '@'");
                }
                UIProperty property = UIProperty.Find(text);
                if (property == null)
                {
                    throw Error("unknown property '" + text + "'");
                }
                Next();
                Expect("=");
                object value = ParseValue(property);
                return new Comparison(property, value);
            }

            /// <summary>
            /// Converts the token to the property's type before building the Comparison.
            /// ControlType properties take a ControlType argument or a name that FindControlType
            /// knows; string properties take anything but a bare word; bool and int properties take
            /// anything but a quoted string. A property of any other type accepts no value, and
            /// every refusal ends in the same error.
            /// </summary>
            private object ParseValue(UIProperty property)
            {
                object value;
                if (kind == Token.Argument)
                {
                    value = argument;
                }
                else if (kind == Token.String || kind == Token.Word || kind == Token.Number)
                {
                    value = text;
                }
                else
                {
                    throw Error("a value must follow '='");
                }
                Token valueKind = kind;
                int valueStart = start;
                // Next overwrites kind and start, so both are saved first. start is restored
                // before the error so that the reported position points at the value, not at the
                // token after it.
                Next();
                try
                {
                    if (property.Type == typeof(ControlType))
                    {
                        // A placeholder argument that is already a ControlType passes through
                        // unchanged. Any other value is looked up by its text, so {0} with the
                        // string Button also works.
                        ControlType controlType = value as ControlType ?? FindControlType(Convert.ToString(value, CultureInfo.InvariantCulture));
                        if (controlType != null)
                        {
                            return controlType;
                        }
                    }
                    else if (property.Type == typeof(string))
                    {
                        // Rejecting a bare word keeps @Name = OK from reading as text; 'OK', 12
                        // and a placeholder all become strings.
                        if (valueKind != Token.Word)
                        {
                            return Convert.ToString(value, CultureInfo.InvariantCulture);
                        }
                    }
                    else if (property.Type == typeof(bool) || property.Type == typeof(int))
                    {
                        if (valueKind != Token.String)
                        {
                            // Converts with invariant culture: the word true becomes a bool, 42
                            // becomes an int, and a long argument 42L becomes int 42. A lone -,
                            // true for an int, or 99999999999 all throw and end in the error
                            // below.
                            return Convert.ChangeType(value, property.Type, CultureInfo.InvariantCulture);
                        }
                    }
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
                catch (OverflowException)
                {
                }
                start = valueStart;
                throw Error("'" + value + "' is not a value of @" + property.Name);
            }

            private bool IsWord(string word)
            {
                return kind == Token.Word && string.Equals(text, word, StringComparison.OrdinalIgnoreCase);
            }

            private void Expect(string symbol)
            {
                if (kind != Token.Symbol || text != symbol)
                {
                    throw Error("'" + symbol + "' expected" + (kind == Token.End ? " at the end" : " before '" + text + "'"));
                }
                Next();
            }

            private UIQueryException Error(string message)
            {
                // start is zero-based, so the reported position is one-based. In @Foo = 1, if no
                // property is named Foo, the error is at position 2.
                return new UIQueryException(string.Format(CultureInfo.InvariantCulture,
                    "Invalid query \"{0}\" at position {1}: {2}.", query, start + 1, message));
            }

            /// <summary>
            /// Reads the next token into kind, text (and argument for a placeholder).
            /// </summary>
            private void Next()
            {
                while (position < query.Length && char.IsWhiteSpace(query[position]))
                {
                    position++;
                }
                // Set after the whitespace is skipped, so start marks the token's first character.
                start = position;
                if (position == query.Length)
                {
                    kind = Token.End;
                    text = string.Empty;
                    return;
                }
                char c = query[position];
                if (c == '\'' || c == '"')
                {
                    // Strings have no escapes and end at the next matching quote, so a string can
                    // hold the other quote character but never its own.
                    int end = query.IndexOf(c, position + 1);
                    if (end < 0)
                    {
                        throw Error("unterminated string");
                    }
                    kind = Token.String;
                    text = query.Substring(position + 1, end - position - 1);
                    position = end + 1;
                }
                else if (c == '{')
                {
                    int end = query.IndexOf('}', position);
                    int index;
                    // NumberStyles.None accepts digits only, so {-1}, { 0} and {} all fail with
                    // this message.
                    if (end < 0 || !int.TryParse(query.Substring(position + 1, end - position - 1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                    {
                        throw Error("a placeholder is written {n}");
                    }
                    // A placeholder past the end of args is rejected while tokenizing, before the
                    // property's type is known.
                    if (index >= args.Length)
                    {
                        throw Error("no argument for {" + index + "}");
                    }
                    kind = Token.Argument;
                    text = query.Substring(position, end - position + 1);
                    argument = args[index];
                    position = end + 1;
                }
                else if (c == '-' || char.IsDigit(c))
                {
                    // A number is an optional leading minus followed by digits only: 1.5 reads as
                    // 1 and then fails on the '.', and a lone - becomes a number that no
                    // conversion accepts.
                    int end = position + 1;
                    while (end < query.Length && char.IsDigit(query[end]))
                    {
                        end++;
                    }
                    kind = Token.Number;
                    text = query.Substring(position, end - position);
                    position = end;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int end = position + 1;
                    // Dots and digits continue a word, so ControlType.Button is one token.
                    // Keywords such as and are words too; only IsWord tells them apart.
                    while (end < query.Length && (char.IsLetterOrDigit(query[end]) || query[end] == '_' || query[end] == '.'))
                    {
                        end++;
                    }
                    kind = Token.Word;
                    text = query.Substring(position, end - position);
                    position = end;
                }
                else if (c == '(' || c == ')' || c == '@' || c == '=')
                {
                    kind = Token.Symbol;
                    text = c.ToString();
                    position++;
                }
                else
                {
                    // Any other character, such as a comma or '<', fails at its own position.
                    throw Error("unexpected '" + c + "'");
                }
            }

            private enum Token { End, Word, Number, String, Symbol, Argument }

            private readonly string query;
            private readonly object[] args;
            /// <summary>
            /// position is the next unread character; start is the first character of the current
            /// token.
            /// </summary>
            private int position;
            private int start;
            private Token kind;
            private string text;
            /// <summary>
            /// Holds the last placeholder's argument; ParseValue reads it only while kind is
            /// Argument.
            /// </summary>
            private object argument;
        }

        #endregion

        /// <summary>
        /// Shared by the True and False properties and by the parser, so every true in a query
        /// yields this same instance.
        /// </summary>
        private static readonly UICondition trueCondition = new Constant(true);
        private static readonly UICondition falseCondition = new Constant(false);
    }

    /// <summary>
    /// Thrown by UICondition.Create for a query it cannot read.
    /// </summary>
    [Serializable]
    public class UIQueryException : Exception
    {
        public UIQueryException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The serialization constructor that a [Serializable] exception needs in order to be
        /// rebuilt from serialized data.
        /// </summary>
        protected UIQueryException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
