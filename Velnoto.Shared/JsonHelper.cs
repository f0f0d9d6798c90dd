/*
 * Each reader takes the TextReader by ref and consumes one token, peeking so that the character
 * after the token stays unread for the caller. Only ReadString skips leading whitespace; numbers
 * and bare words must start at the reader's position. EscapeString works the other way, turning a
 * .NET string into the body of a JSON string literal.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace Velnoto.json
{
    // The lexer under Json.cs: reads the tokens of a JSON text from a TextReader.
    public static class JsonHelper
    {
        public static void ReadWhiteSpace(ref TextReader stream)
        {
            // Peek returns -1 at end of input, so checking it first stops the loop there instead
            // of casting -1 to a char.
            while (stream.Peek() >= 0 && char.IsWhiteSpace((char)stream.Peek()))
                stream.Read();
        }

        // Reads a quoted string, the reader standing on the opening quote.
        public static string ReadString(ref TextReader stream)
        {
            // Any first character other than a quote, or end of input, raises
            // InvalidDataException.
            ReadWhiteSpace(ref stream);
            if (stream.Read() != '"')
                throw new InvalidDataException("JSON: string expected");
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                int c = stream.Read();
                if (c < 0)
                    throw new InvalidDataException("JSON: unterminated string");
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append((char)c);
                    continue;
                }
                c = stream.Read();
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        char[] hex = new char[4];
                        if (stream.Read(hex, 0, 4) != 4)
                            throw new InvalidDataException("JSON: bad unicode escape");
                        sb.Append((char)int.Parse(new string(hex), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        break;
                    case -1: throw new InvalidDataException("JSON: unterminated string");
                    // Any other escaped character, including '"', '\\' and '/', is appended as it
                    // stands.
                    default: sb.Append((char)c); break;
                }
            }
        }

        // Reads a number; an integer that fits in an int is a jint, anything else a jdouble.
        public static string ReadNumberString(ref TextReader stream, out JValueType type)
        {
            StringBuilder sb = new StringBuilder();
            // Characters are collected without checking their order, so "1-2" is taken whole; the
            // loop stops at the first character outside the set, such as ',' or '}'.
            while (stream.Peek() >= 0 && "+-0123456789.eE".IndexOf((char)stream.Peek()) >= 0)
                sb.Append((char)stream.Read());
            string str = sb.ToString();
            // Only a leading sign is allowed, so "42" gives jint, while "3.5", "1e3" and
            // "3000000000" (beyond int range) give jdouble.
            type = int.TryParse(str, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _) ? JValueType.jint : JValueType.jdouble;
            return str;
        }

        // Reads a bare word: true, false or null.
        public static string ReadAlphaVal(ref TextReader stream)
        {
            StringBuilder sb = new StringBuilder();
            // Stops at the first non-letter; an empty result means the reader was on no word at
            // all.
            while (stream.Peek() >= 0 && char.IsLetter((char)stream.Peek()))
                sb.Append((char)stream.Read());
            return sb.ToString();
        }

        public static string EscapeString(string str)
        {
            StringBuilder sb = new StringBuilder(str.Length);
            foreach (char c in str)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
