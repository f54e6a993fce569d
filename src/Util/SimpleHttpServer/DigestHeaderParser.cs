using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AudioNote.Util.SimpleHttpServer
{
    /// <summary>
    /// Parses the value of an RFC 2617 Digest Authorization header.
    /// </summary>
    internal class DigestHeaderParser
    {
        /// <summary>
        /// RFC 2616 separators. Together with control characters, they end a token.
        /// </summary>
        private static readonly char[] separators = new char[]
        {
            '(', ')', '<', '>', '@', ',', ';', ':', '\\', '"', '/', '[', ']', '?',
            '=', '{', '}', ' ', '\t'
        };

        private TextReader reader;

        private Dictionary<string, string> headerParams;

        /// <summary>
        /// The authentication scheme from the parsed header.
        /// </summary>
        public string AuthScheme { get; private set; }

        /// <summary>
        /// Values of the parameters in the header.
        /// </summary>
        public string this[string paramName]
        {
            get
            {
                string value;
                // A missing parameter yields null rather than throwing, and callers test for null.
                if (!headerParams.TryGetValue(paramName, out value))
                    value = null;
                return value;
            }
        }

        /// <summary>
        /// The names of the parsed parameters.
        /// </summary>
        public ICollection<string> ParamNames
        {
            get { return headerParams.Keys; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DigestHeaderParser()
        {
            AuthScheme = "";
            headerParams = new Dictionary<string, string>();
        }

        /// <summary>
        /// Parses a header value.
        /// </summary>
        /// <param name="headerValue">Value to parse</param>
        /// <returns>True if the header value was parsed successfully; false
        /// if it is malformed.</returns>
        public bool ParseHeader(string headerValue)
        {
            // Each call resets state, so one parser can be reused; parameters from an earlier call
            // are dropped.
            reader = new StringReader(headerValue);
            headerParams.Clear();

            // The scheme is the first token, e.g. "Digest". It is stored as sent and its value is
            // not checked here.
            AuthScheme = ReadToken();
            if (string.IsNullOrEmpty(AuthScheme))
                return false;
            // At least one whitespace character must separate the scheme from the parameters. A
            // header holding only the scheme parses with no parameters.
            if (!AtEnd && string.IsNullOrEmpty(ReadWhitespace()))
                return false;
            while (!AtEnd)
            {
                string name = ReadToken();
                if (name == null)
                    return false;
                if (!ReadChar('='))
                    return false;
                string value = ReadTokenOrQuotedString();
                if (value == null)
                    return false;
                // Parameters are separated by a comma and optional whitespace. A trailing comma at
                // the end of the text ends the loop and is accepted.
                if (!AtEnd)
                {
                    if (!ReadChar(','))
                        return false;
                    ReadWhitespace();
                }
                // If a name repeats, the last value wins.
                headerParams[name] = value;
            }
            return true;
        }

        /// <summary>
        /// Flags whether the current read position is at the end of the text.
        /// </summary>
        protected bool AtEnd
        {
            get { return reader.Peek() < 0; }
        }

        /// <summary>
        /// Reads a substring while a predicate is true.
        /// </summary>
        /// <param name="shouldContinue">Predicate</param>
        /// <returns>The substring</returns>
        protected string ReadWhile(Func<char, bool> shouldContinue)
        {
            StringBuilder sb = new StringBuilder();
            // Stops at the end of the text or at the first rejected character, which stays unread
            // for the next reader.
            while (reader.Peek() >= 0 && shouldContinue((char)reader.Peek()))
                sb.Append((char)reader.Read());
            return sb.ToString();
        }

        /// <summary>
        /// Determines whether a character is a "separator" as defined by RFC 2616.
        /// </summary>
        /// <param name="ch">Character to test</param>
        /// <returns>True if the character is a separator</returns>
        protected bool IsSeparator(char ch)
        {
            return Array.IndexOf<char>(separators, ch) >= 0;
        }

        /// <summary>
        /// Determines whether a character is a "token character" as defined by RFC 2616.
        /// </summary>
        /// <param name="ch">Character to test</param>
        /// <returns>True if the character is a token character; false otherwise</returns>
        protected bool IsTokenChar(char ch)
        {
            // Besides the separators, control characters such as CR and LF end a token. Non-ASCII
            // characters count as token characters.
            return (!char.IsControl(ch) && !IsSeparator(ch));
        }

        /// <summary>
        /// Reads an RFC 2616 token.
        /// </summary>
        /// <returns>The next token, or the empty string if there is no next token</returns>
        protected string ReadToken()
        {
            return ReadWhile(IsTokenChar);
        }

        /// <summary>
        /// Reads an RFC 2616 quoted string.
        /// </summary>
        /// <returns>The string without the quotes, or null if a quoted string could not
        /// be read from the current position.</returns>
        protected string ReadQuotedString()
        {
            if (AtEnd)
                return null;

            char ch = (char)reader.Peek();
            if (ch != '"')
                return null;

            // Consumes the opening quote.
            reader.Read();

            StringBuilder sb = new StringBuilder();
            while (true)
            {
                // A quote that is never closed returns null, which makes the whole header
                // malformed.
                if (AtEnd)
                    return null;
                ch = (char)reader.Read();
                if (ch == '"')
                    break;
                // A backslash takes the next character literally, e.g. \" yields ".
                if (ch == '\\')
                {
                    if (AtEnd)
                        return null;
                    sb.Append((char)reader.Read());
                }
                else
                    sb.Append(ch);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads an RFC 2616 "token" or a quoted string
        /// </summary>
        /// <returns>The next token or quoted string, or null if there is none.</returns>
        protected string ReadTokenOrQuotedString()
        {
            if (AtEnd)
                return null;

            char ch = (char)reader.Peek();
            if (ch == '"')
                return ReadQuotedString();
            else
                return ReadToken();
        }

        /// <summary>
        /// Reads an RFC 2616 "linear whitespace".
        /// </summary>
        /// <returns>The next stretch of whitespace characters, or the empty string if there is none.</returns>
        protected string ReadWhitespace()
        {
            // Char.IsWhiteSpace also matches newlines and Unicode spaces, not only space and tab.
            return ReadWhile(ch => Char.IsWhiteSpace(ch));
        }

        /// <summary>
        /// Reads a fixed character
        /// </summary>
        /// <param name="ch">Character to read</param>
        /// <returns>True if the character was read successfully; false if it is not the next character</returns>
        protected bool ReadChar(char ch)
        {
            // Peek returns -1 at the end of the text, which never equals a char, so this returns
            // false there.
            if (reader.Peek() == ch)
            {
                reader.Read();
                return true;
            }
            else
                return false;
        }
    }
}
