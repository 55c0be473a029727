/*
 * Implements the object kind of JSON node on a string-keyed dictionary, plus a static JSON.Parse
 * that forwards to JSONNode.Parse. Reading a missing key returns a new JSONLazyCreator tied to
 * this node and key instead of null, while integer indexes walk the dictionary's enumeration
 * order. The same dictionary feeds compact text, indented text and binary output, each written in
 * that enumeration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UTNotifications
{
    public class JSONClass : JSONNode, IEnumerable
    {
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        /// <summary>
        /// The setter overwrites an existing key or adds a new one, so assigning never throws on a
        /// duplicate key.
        /// </summary>
        public override JSONNode this[string aKey]
        {
            get
            {
                if (m_Dict.ContainsKey(aKey))
                {
                    return m_Dict[aKey];
                }
                return new JSONLazyCreator(this, aKey);
            }
            set
            {
                if (m_Dict.ContainsKey(aKey))
                {
                    m_Dict[aKey] = value;
                }
                else
                {
                    m_Dict.Add(aKey, value);
                }
            }
        }
        /// <summary>
        /// Position-based access uses ElementAt, which walks the dictionary each call; an
        /// out-of-range index gives null on read and is ignored on write.
        /// </summary>
        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                {
                    return null;
                }
                return m_Dict.ElementAt(aIndex).Value;
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                {
                    return;
                }
                string key = m_Dict.ElementAt(aIndex).Key;
                m_Dict[key] = value;
            }
        }
        public override int Count
        {
            get
            {
                return m_Dict.Count;
            }
        }
        /// <summary>
        /// A null or empty key stores the item under a fresh GUID string, so keyless additions are
        /// kept instead of colliding; a repeated non-empty key replaces the old value.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            if (!string.IsNullOrEmpty(aKey))
            {
                if (m_Dict.ContainsKey(aKey))
                {
                    m_Dict[aKey] = aItem;
                }
                else
                {
                    m_Dict.Add(aKey, aItem);
                }
            }
            else
            {
                m_Dict.Add(Guid.NewGuid().ToString(), aItem);
            }
        }
        public override JSONNode Remove(string aKey)
        {
            if (!m_Dict.ContainsKey(aKey))
            {
                return null;
            }
            JSONNode result = m_Dict[aKey];
            m_Dict.Remove(aKey);
            return result;
        }
        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Dict.Count)
            {
                return null;
            }
            KeyValuePair<string, JSONNode> keyValuePair = m_Dict.ElementAt(aIndex);
            m_Dict.Remove(keyValuePair.Key);
            return keyValuePair.Value;
        }
        /// <summary>
        /// Matches by reference, not by equal content. First throws when nothing matches, and the
        /// catch turns that into a null result.
        /// </summary>
        public override JSONNode Remove(JSONNode aNode)
        {
            JSONNode result;
            try
            {
                KeyValuePair<string, JSONNode> keyValuePair = m_Dict.Where(k => ReferenceEquals(k.Value, aNode)).First();
                m_Dict.Remove(keyValuePair.Key);
                result = aNode;
            }
            catch
            {
                result = null;
            }
            return result;
        }
        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
                {
                    yield return pair.Value;
                }
            }
        }
        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                yield return pair;
            }
        }
        /// <summary>
        /// Compact form. Before the first pair the text is only "{", so the length check puts a
        /// comma before every later pair but not the first; for example, two pairs give {"a":1,
        /// "b":2}.
        /// </summary>
        public override string ToString()
        {
            string text = "{";
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                if (text.Length > 2)
                {
                    text += ", ";
                }
                text += "\"" + JSONNode.Escape(pair.Key) + "\":" + pair.Value.ToString();
            }
            text += "}";
            return text;
        }
        /// <summary>
        /// Indented form: the text starts as "{ ", so the length check only passes after the first
        /// pair. Each pair goes on its own line indented by aPrefix plus three spaces, and child
        /// values receive that longer prefix so nesting deepens the indent.
        /// </summary>
        public override string ToString(string aPrefix)
        {
            string text = "{ ";
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                if (text.Length > 3)
                {
                    text += ", ";
                }
                text = text + "\n" + aPrefix + "   ";
                text += "\"" + JSONNode.Escape(pair.Key) + "\" : " + pair.Value.ToString(aPrefix + "   ");
            }
            text = text + "\n" + aPrefix + "}";
            return text;
        }
        /// <summary>
        /// Writes a leading byte 2, then the entry count, then each key followed by its value's own
        /// serialization.
        /// </summary>
        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)2);
            aWriter.Write(m_Dict.Count);
            foreach (string key in m_Dict.Keys)
            {
                aWriter.Write(key);
                m_Dict[key].Serialize(aWriter);
            }
        }
    }
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
