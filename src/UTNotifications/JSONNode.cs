/*
 * Reads JSON text into a tree of nodes and writes the tree back as text or as a tagged binary
 * stream. Parse walks the string once with one index passed by ref: ParseValue branches on the
 * first character, recurses for objects and arrays, and relies on ParseString, Expect and
 * SkipWhitespace, and every failure comes out of Error as a FormatException. Values keep their
 * source text, so numbers are checked but never converted. A JSONLazyCreator's key lookups keep
 * returning new creators, so a chain of keys below a missing one can be walked until AsArray or
 * Add builds the path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UTNotifications
{
    /// <summary>
    /// A parsed JSON value. Objects are JSONClass, arrays JSONArray, strings, numbers and literals
    /// JSONData (kept as text). The base is a leaf with no children: its setters and Add ignore
    /// what they are given, Remove finds nothing, and Serialize writes nothing.
    /// </summary>
    public abstract class JSONNode
    {
        /// <summary>
        /// The base getters return null, so indexing a leaf gives null rather than a lazy creator.
        /// </summary>
        public virtual JSONNode this[string aKey]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return null; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        /// <summary>
        /// The text of a string, number or literal; empty for objects, arrays and missing values.
        /// </summary>
        public virtual string Value
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// This node as an array, or null when it is not one.
        /// </summary>
        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            // Yield break gives an empty sequence rather than null, so a leaf's children can be
            // looped over safely.
            get { yield break; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public virtual JSONNode Remove(string aKey)
        {
            return null;
        }

        public virtual JSONNode Remove(int aIndex)
        {
            return null;
        }

        public virtual JSONNode Remove(JSONNode aNode)
        {
            return null;
        }

        public virtual string ToString(string aPrefix)
        {
            // A leaf has no nesting, so the prefix is ignored and the plain form is used.
            return ToString();
        }

        public virtual void Serialize(BinaryWriter aWriter)
        {
        }

        /// <summary>
        /// Escapes a string for use between JSON quotes: quote, backslash and control characters.
        /// </summary>
        public static string Escape(string aText)
        {
            // The input length is the smallest the output can be, since every character is kept or
            // lengthened.
            StringBuilder result = new StringBuilder(aText.Length);
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '"': result.Append("\\\""); break;
                    case '\\': result.Append("\\\\"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\t': result.Append("\\t"); break;
                    case '\b': result.Append("\\b"); break;
                    case '\f': result.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            result.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            result.Append(c);
                        }
                        break;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Parses one JSON value; malformed text throws FormatException.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            // The index is shared by reference with every helper, and each helper leaves it just
            // past what it consumed.
            int i = 0;
            JSONNode node = ParseValue(aJSON, ref i);
            SkipWhitespace(aJSON, ref i);
            // Anything but whitespace after the first value throws: "1 2" stops the token at index
            // 1, whitespace moves i to 2, and the error reports '2' at 2.
            if (i < aJSON.Length)
            {
                throw Error(aJSON, i);
            }
            return node;
        }

        private static JSONNode ParseValue(string s, ref int i)
        {
            SkipWhitespace(s, ref i);
            if (i >= s.Length)
            {
                throw Error(s, i);
            }

            char c = s[i];
            if (c == '{' || c == '[')
            {
                bool isObject = c == '{';
                char close = isObject ? '}' : ']';
                JSONNode container = isObject ? new JSONClass() : (JSONNode)new JSONArray();
                i++;
                SkipWhitespace(s, ref i);
                // An immediately closing bracket returns the empty container; without this, "{}"
                // would read '}' as a key and throw.
                if (i < s.Length && s[i] == close)
                {
                    i++;
                    return container;
                }
                while (true)
                {
                    if (isObject)
                    {
                        // ParseString needs the quote exactly at i, so the whitespace before a key
                        // is skipped here.
                        SkipWhitespace(s, ref i);
                        string key = ParseString(s, ref i);
                        Expect(s, ref i, ':');
                        container[key] = ParseValue(s, ref i);
                    }
                    else
                    {
                        // Array elements are added with a null key, which JSONArray.Add ignores.
                        container.Add(null, ParseValue(s, ref i));
                    }
                    SkipWhitespace(s, ref i);
                    // A trailing comma, as in "[1,]", loops back, and ParseValue meets ']' as an
                    // empty token that fails the number check and throws.
                    if (i < s.Length && s[i] == ',')
                    {
                        i++;
                        continue;
                    }
                    // Anything other than a comma or the matching bracket throws here, and so does
                    // the end of the text.
                    Expect(s, ref i, close);
                    return container;
                }
            }
            if (c == '"')
            {
                return new JSONData(ParseString(s, ref i));
            }

            // A number or true, false, null: kept as its text.
            int start = i;
            // The token runs until a delimiter, a space, a tab or a line break, so "12}" yields
            // "12" and leaves i on '}'.
            while (i < s.Length && ",:]} \t\r\n".IndexOf(s[i]) < 0)
            {
                i++;
            }
            string token = s.Substring(start, i - start);
            double number;
            // The literals must match exactly and anything else must parse as an invariant-culture
            // double, so "1e3" and "-0.5" pass while "True" throws at the token's start.
            if (token != "true" && token != "false" && token != "null"
                && !double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw Error(s, start);
            }
            // The raw token is stored, so Value returns "1e3" unchanged, and null becomes the text
            // "null" rather than a null reference.
            return new JSONData(token);
        }

        private static string ParseString(string s, ref int i)
        {
            // Callers must leave i on the opening quote; ParseValue checks it first and
            // ParseValue's object loop skips whitespace before calling.
            if (i >= s.Length || s[i] != '"')
            {
                throw Error(s, i);
            }
            i++;
            StringBuilder result = new StringBuilder();
            while (i < s.Length && s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\')
                {
                    result.Append(c);
                    continue;
                }
                // A backslash as the last character breaks out of the loop, and the end check
                // below then throws.
                if (i >= s.Length)
                {
                    break;
                }
                char e = s[i++];
                switch (e)
                {
                    case '"':
                    case '\\':
                    // An escaped quote, backslash or slash stands for itself.
                    case '/': result.Append(e); break;
                    case 'n': result.Append('\n'); break;
                    case 'r': result.Append('\r'); break;
                    case 't': result.Append('\t'); break;
                    case 'b': result.Append('\b'); break;
                    case 'f': result.Append('\f'); break;
                    case 'u':
                        int code;
                        if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            throw Error(s, i);
                        }
                        result.Append((char)code);
                        i += 4;
                        break;
                    default:
                        // Using i - 1 points the error at the unknown escape letter itself.
                        throw Error(s, i - 1);
                }
            }
            // Reaching the end without a closing quote throws; otherwise i steps past the quote.
            if (i >= s.Length)
            {
                throw Error(s, i);
            }
            i++;
            return result.ToString();
        }

        private static void Expect(string s, ref int i, char c)
        {
            SkipWhitespace(s, ref i);
            if (i >= s.Length || s[i] != c)
            {
                throw Error(s, i);
            }
            i++;
        }

        private static void SkipWhitespace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
            {
                i++;
            }
        }

        private static FormatException Error(string s, int i)
        {
            // Positions are zero-based indexes into the source string.
            return new FormatException(i < s.Length ? "JSON: unexpected '" + s[i] + "' at " + i : "JSON: unexpected end");
        }
    }

    /// <summary>
    /// A JSON array; Add appends (its key is ignored).
    /// </summary>
    public class JSONArray : JSONNode
    {
        private List<JSONNode> m_List = new List<JSONNode>();

        /// <summary>
        /// Out of range reads null; an out-of-range write appends.
        /// </summary>
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    return null;
                }
                return m_List[aIndex];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    // Any out-of-range index appends, -1 or 100 alike, so the stored position can
                    // differ from the index given.
                    m_List.Add(value);
                }
                else
                {
                    m_List[aIndex] = value;
                }
            }
        }

        public override int Count
        {
            get { return m_List.Count; }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return m_List; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        public override string ToString()
        {
            // Items use their own ToString, and every value prints quoted, so [1, true] prints as
            // ["1", "true"].
            return "[" + string.Join(", ", m_List) + "]";
        }

        public override string ToString(string aPrefix)
        {
            string text = "[ ";
            for (int i = 0; i < m_List.Count; i++)
            {
                // Each level adds three spaces to the prefix, and every item starts on its own
                // line under it.
                text += (i > 0 ? ", " : "") + "\n" + aPrefix + "   " + m_List[i].ToString(aPrefix + "   ");
            }
            return text + "\n" + aPrefix + "]";
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Tag 1 marks an array: Int32 count, then the items.
            aWriter.Write((byte)1);
            // BinaryWriter writes the count as a four-byte little-endian Int32, ahead of the items
            // it counts.
            aWriter.Write(m_List.Count);
            foreach (JSONNode item in m_List)
            {
                item.Serialize(aWriter);
            }
        }
    }

    /// <summary>
    /// A string, number or literal, kept as text.
    /// </summary>
    public class JSONData : JSONNode
    {
        private string m_Data;

        public JSONData(string aData)
        {
            m_Data = aData;
        }

        public override string Value
        {
            get { return m_Data; }
        }

        public override string ToString()
        {
            // Numbers and literals are quoted too, so this text does not keep the difference
            // between 1 and "1".
            return "\"" + Escape(m_Data) + "\"";
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Tag 3 marks a value, written as a length-prefixed string.
            aWriter.Write((byte)3);
            // BinaryWriter writes the string as UTF-8, after a 7-bit-encoded byte length.
            aWriter.Write(m_Data);
        }
    }

    /// <summary>
    /// What a JSONClass gives for a missing key: reads as empty, further keys are missing too, and
    /// asking for it as an array puts an empty array under that key (creating missing parents).
    /// </summary>
    public class JSONLazyCreator : JSONNode
    {
        private JSONNode m_Node;
        private string m_Key;

        public JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_Node = aNode;
            m_Key = aKey;
        }

        public override JSONNode this[string aKey]
        {
            // Each further key makes a creator whose parent is this one, so nothing is built until
            // AsArray or Add is called at the end of the chain.
            get { return new JSONLazyCreator(this, aKey); }
        }

        public override JSONArray AsArray
        {
            get
            {
                JSONArray created = new JSONArray();
                // If the parent is itself a creator, its Add builds that object in its own parent
                // first: with a["x"] giving a creator, a["x"]["y"].AsArray adds a new object under
                // x holding y, and y holds the new empty array.
                m_Node.Add(m_Key, created);
                return created;
            }
        }

        /// <summary>
        /// Adding to a missing object creates it in its parent.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            JSONClass created = new JSONClass();
            created.Add(aKey, aItem);
            m_Node.Add(m_Key, created);
        }

        public override string ToString()
        {
            // Empty text, which matches the empty Value inherited from the base, so a missing key
            // reads as empty either way.
            return string.Empty;
        }
    }
}
