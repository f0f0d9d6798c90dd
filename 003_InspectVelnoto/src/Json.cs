/*
 * Parses JSON text from a TextReader into a tree of JsonValue, JsonArray, JsonObject and
 * JsonNamedValue nodes, writes that tree back out as JSON text, and searches or edits it by member
 * name. Parsing is recursive descent: JsonValue.ReadValue peeks one character to pick a branch and
 * calls JsonArray.ReadArray or JsonObject.ReadObject. ReadObject calls
 * JsonNamedValue.ReadNamedValue, and nested values come back through ReadValue, all sharing one
 * reader that each step advances. Output goes through ToString, which builds a string, or
 * WriteJson, which writes into a TextWriter and puts a space after each comma. The name searches
 * go depth first through object members in list order and never descend into arrays, and
 * ReplaceObj swaps member values for entries of a lookup list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;

namespace Velnoto.json
{
    /// <summary>
    /// Holds one JSON value as a type tag plus a boxed item. The two must agree, because ToString,
    /// WriteJson and the JsonNamedValue getters cast item by the tag, and a mismatch throws
    /// InvalidCastException.
    /// </summary>
    public class JsonValue
    {
        /// <summary>
        /// Each constructor sets this tag together with item, and every switch and cast in this
        /// file reads it.
        /// </summary>
        public JValueType type;
        public object item;

        //Empty Constructor
        public JsonValue()
        {
            item = null;
            type = JValueType.jnull;
        }

        public JsonValue(string str)
        {
            item = str;
            type = JValueType.jstring;
        }

        public JsonValue(bool val)
        {
            item = val;
            type = JValueType.jbool;
        }

        public JsonValue(int i)
        {
            item = i;
            type = JValueType.jint;
        }

        public JsonValue(double d)
        {
            item = d;
            type = JValueType.jdouble;
        }

        public JsonValue(JsonObject obj)
        {
            item = obj;
            type = JValueType.jobject;
        }

        public JsonValue(JsonArray array)
        {
            item = array;
            type = JValueType.jarray;
        }
        /// <summary>
        /// Sets item and tag exactly as given, with no check that they match. The JsonNamedValue
        /// constructor and ReplaceObj build values through this.
        /// </summary>
        public JsonValue(object obj, JValueType jtype)
        {
            item = obj;
            type = jtype;
        }

        /// <summary>
        /// Reads exactly one value, starting after any whitespace, and leaves the reader just past
        /// its last character. Nested objects and arrays recurse back here through ReadObject and
        /// ReadArray. At end of input Peek returns -1, which matches no branch and reaches the
        /// throw.
        /// </summary>
        public static JsonValue ReadValue(ref TextReader stream)
        {
            JsonHelper.ReadWhiteSpace(ref stream);

            // Peek does not consume, so the reader each branch calls still sees the opening
            // character itself.
            int c = stream.Peek();

            //"
            if (c == 34)
            {
                string str = JsonHelper.ReadString(ref stream);
                return new JsonValue(str);
            }
            //0-9 or -
            else if ((c >= 48 && c <= 57) || c == 45)
            {
                JsonValue val = new JsonValue();

                // ReadNumberString must assign val.type through its out parameter, and the tag it
                // reports chooses the parse below. Both parses use the invariant culture, so "2.5"
                // gives 2.5 whatever the machine's locale.
                string str = JsonHelper.ReadNumberString(ref stream, out val.type);

                if (val.type == JValueType.jint)
                {
                    // If a digit string reported as jint lies outside the 32-bit range, int.Parse
                    // throws OverflowException.
                    int i = int.Parse(str, CultureInfo.InvariantCulture);
                    val.item = i;
                }
                else
                {
                    double d = double.Parse(str, CultureInfo.InvariantCulture);
                    val.item = d;
                }

                return val;
            }
            //tT
            else if (c == 116 || c == 84)
            {
                // The word from ReadAlphaVal is compared ignoring case, so "True" is accepted. Any
                // other word skips the return and falls through to the throw at the end.
                string str = JsonHelper.ReadAlphaVal(ref stream);
                if (str.ToUpperInvariant() == "TRUE")
                {
                    return new JsonValue(true);
                }
            }
            //fF
            else if (c == 102 || c == 70)
            {
                string str = JsonHelper.ReadAlphaVal(ref stream);
                if (str.ToUpperInvariant() == "FALSE")
                {
                    return new JsonValue(false);
                }
            }
            //nN
            else if (c == 110 || c == 78)
            {
                string str = JsonHelper.ReadAlphaVal(ref stream);
                if (str.ToUpperInvariant() == "NULL")
                {
                    return new JsonValue();
                }
            }
            //{
            else if (c == 123)
            {
                // The object and array readers are handed the reader at the bracket itself:
                // ReadArray checks the '[' and ReadObject discards the '{'.
                return (new JsonValue(JsonObject.ReadObject(ref stream)));
            }
            //[
            else if (c == 91)
            {
                return (new JsonValue(JsonArray.ReadArray(ref stream)));
            }
            // Reached for an unexpected first character or a misspelled literal. c is printed as
            // its numeric code, so 'x' shows as 120 and end of input as -1.
            throw new Exception(string.Format("Invalid json in ReadValue(ref TextReader stream). Expected \", +, -, numerical digit, t, T, f, F, n, N, [ or {{, got '{0}'", c));
        }


        //Writes the JsonValue as a json string
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Produces compact text with no spaces. Strings are quoted through
            // JsonHelper.EscapeString, numbers use the invariant culture, and containers call
            // their own ToString, which comes back here for each element.
            switch (type)
            {
                case JValueType.jstring:
                    return "\"" + JsonHelper.EscapeString((string)item) + "\"";
                case JValueType.jint:
                    return ((int)item).ToString(CultureInfo.InvariantCulture);
                case JValueType.jdouble:
                    // The invariant culture keeps the decimal point, so 0.5 is written 0.5 and
                    // never 0,5.
                    return ((double)item).ToString(CultureInfo.InvariantCulture);
                case JValueType.jbool:
                    if ((bool)item)
                        return "true";
                    else
                        return "false";
                case JValueType.jnull:
                    return "null";
                case JValueType.jobject:
                    return ((JsonObject)item).ToString();
                case JValueType.jarray:
                    return ((JsonArray)item).ToString();
            }
            // Reached when type is none of the seven tags handled above.
            throw new Exception(string.Format("Invalid type property in JsonValue: {0}", this.type));
        }

        /// <summary>
        /// Streams the same text as ToString straight into the writer, except that nested object
        /// and array elements are separated by ", " rather than ",". The same writer is passed on
        /// to each nested WriteJson.
        /// </summary>
        public void WriteJson(ref System.IO.TextWriter stream)
        {
            switch (type)
            {
                case JValueType.jstring:
                    stream.Write("\"" + JsonHelper.EscapeString((string)item) + "\"");
                    break;
                case JValueType.jint:
                    stream.Write(((int)item).ToString(CultureInfo.InvariantCulture));
                    break;
                case JValueType.jdouble:
                    stream.Write(((double)item).ToString(CultureInfo.InvariantCulture));
                    break;
                case JValueType.jbool:
                    if ((bool)item)
                        stream.Write("true");
                    else
                        stream.Write("false");
                    break;
                case JValueType.jnull:
                    stream.Write("null");
                    break;
                case JValueType.jobject:
                    ((JsonObject)item).WriteJson(ref stream);
                    break;
                case JValueType.jarray:
                    JsonArray ja = (JsonArray)item;
                    ja.WriteJson(ref stream);
                    break;
                default:
                    throw new Exception(string.Format("Invalid type property in JsonValue: {0}", this.type));
            }

        }

    }
    //Null = type JValueType.jnull and item is null
    //String = type JValueType.jstring and item is a string holding the contents of the string
    //Int = type JValueType.jint and item is an int holding the number that's read
    //Double = type JValueType.jdouble and item is double holding the number that's read
    //bool = type JValueType.jbool and item is a bool holding the value that's read
    //object = type JValueType.jobject and item is a JSonObject holding a list of named values
    //array = type JValueType.jarray and item is a JSonArray holding a list of un-named values

    public class JsonArray
    {
        /// <summary>
        /// The list passed to the second constructor is kept by reference and not copied, so later
        /// changes made through either side are seen by both.
        /// </summary>
        public List<JsonValue> lArray;//list of values

        public JsonArray()
        {
            lArray = new List<JsonValue>();
        }

        public JsonArray(List<JsonValue> array)
        {
            lArray = array;
        }

        /// <summary>
        /// Expects the reader at '[' and leaves it just past the matching ']'. Each pass reads a
        /// value, skips whitespace and consumes one separator: ',' repeats, ']' ends and anything
        /// else throws. For "[1, 2]", '[' is consumed and 1 read, then ',' is read. ReadValue skips
        /// the space and reads 2, and ']' ends the loop.
        /// </summary>
        public static JsonArray ReadArray(ref TextReader stream)
        {
            JsonArray array = new JsonArray();
            int i = stream.Peek();
            if (i != 91) //[
                throw new Exception(string.Format("Invalid json in ReadArray(ref TextReader stream). Expected '[', got '{0}'", i));
            stream.Read();
            JsonHelper.ReadWhiteSpace(ref stream);
            // The empty array is handled before the loop because the loop always begins by reading
            // a value, and ']' cannot start one.
            if (stream.Peek() == 93) //]
            {
                stream.Read();
                return array;
            }
            do
            {
                JsonValue val = JsonValue.ReadValue(ref stream);
                array.Add(val);
                JsonHelper.ReadWhiteSpace(ref stream);
                // Read, unlike Peek, consumes the separator, so the next ReadValue starts after
                // the comma.
                i = stream.Read();
            } while (i == 44);
            if (i == 93) //]
                return array;
            throw new Exception(string.Format("Invalid json in ReadArray(ref TextReader stream). Expected ',' or ']', got '{0}'", i));
        }
        public void Add(JsonValue value)
        {
            lArray.Add(value);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            // Despite its name, first turns true only after the first element is appended. It
            // gates the comma, so two ints give "[1,2]" with no leading or trailing separator.
            bool first = false;
            foreach (JsonValue jv in lArray)
            {
                if (first) sb.Append(',');
                sb.Append(jv.ToString());
                first = true;
            }
            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Writes the first element alone and prefixes each later one with ", ", giving "[1, 2]"
        /// for two ints. An empty list gives "[]".
        /// </summary>
        public void WriteJson(ref TextWriter stream)
        {
            stream.Write('[');
            if (lArray.Count > 0)
            {
                lArray[0].WriteJson(ref stream);
                for (int i = 1; i < lArray.Count; ++i)
                {
                    stream.Write(", ");
                    lArray[i].WriteJson(ref stream);
                }
            }

            stream.Write(']');
        }
    }


    /// <summary>
    /// Members stay in insertion order. Add appends without checking names, so duplicates are kept,
    /// and a lookup returns whichever comes first in search order.
    /// </summary>
    public class JsonObject
    {
        public List<JsonNamedValue> lItems;
        public JsonObject()
        {
            lItems = new List<JsonNamedValue>();
        }

        public void Add(JsonNamedValue item)
        {
            lItems.Add(item);
        }

        /// <summary>
        /// Discards the first character unchecked, relying on the caller being at '{', as
        /// JsonValue.ReadValue is after peeking it. Each pass of the loop skips whitespace, then
        /// reads a member on '"', consumes a ',' or stops on anything else. The stopping character
        /// must be '}', which is then consumed.
        /// </summary>
        public static JsonObject ReadObject(ref TextReader stream)
        {
            JsonObject obj = new JsonObject();

            stream.Read();//Drop opening '{'

            int c;
            while (true)
            {
                JsonHelper.ReadWhiteSpace(ref stream);
                c = stream.Peek();
                if (c == 34)//"
                {
                    // ReadNamedValue reads the quoted name, the ':' and the value, and leaves the
                    // reader after the value.
                    JsonNamedValue val = JsonNamedValue.ReadNamedValue(ref stream);
                    obj.Add(val);
                }
                else if (c == 44)
                    stream.Read();
                else
                    break;
            }

            // End of input also stops the loop, with c as -1, and lands on the throw.
            if (c == 125)//}
            {
                stream.Read();
                return obj;
            }
            throw new Exception(string.Format("Invalid json in ReadObject(ref TextReader stream). Expected '\"', ',' or '}}', got '{0}'", c));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('{');
            bool first = false;
            foreach (JsonNamedValue jnv in lItems)
            {
                if (first)//Dont print the ',' before the first item
                    sb.Append(',');
                sb.Append(jnv.ToString());
                first = true;
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Same layout as JsonArray.WriteJson, applied to name and value pairs: {"a":1, "b":2}.
        /// </summary>
        public void WriteJson(ref System.IO.TextWriter stream)
        {
            stream.Write('{');
            if (lItems.Count > 0)
            {
                lItems[0].WriteJson(ref stream);
                for (int i = 1; i < lItems.Count; ++i)
                {
                    stream.Write(", ");
                    lItems[i].WriteJson(ref stream);
                }
            }
            stream.Write('}');
        }

        /// <summary>
        /// The wrappers without an out parameter discard found and return only the value.
        /// </summary>
        public bool GetBool(string name, bool defval = false, int maxdepth = -1)
        {
            bool found = false;
            return GetBool(name, out found, defval, maxdepth);
        }
        public bool? GetBool(string name, bool? defval = null, int maxdepth = -1)
        {
            bool found = false;
            return GetBool(name, out found, defval, maxdepth);
        }
        /// <summary>
        /// Asks each member in turn. Each member checks its own name and then, if it holds an
        /// object, searches inside it, so a nested hit in an earlier member beats a direct member
        /// listed later: for {"a":{"x":1},"x":2}, GetInt("x") returns 1. When nothing matches,
        /// found stays false and defval is returned.
        /// </summary>
        public bool GetBool(string name, out bool found, bool defval = false, int maxdepth = -1)
        {
            found = false;
            bool ret;
            foreach (JsonNamedValue child in lItems)
            {
                ret = child.GetBool(name, out found, defval, maxdepth);
                if (found) return ret;
            }
            return defval;
        }
        public bool? GetBool(string name, out bool found, bool? defval = null, int maxdepth = -1)
        {
            found = false;
            bool? ret;
            foreach (JsonNamedValue child in lItems)
            {
                ret = child.GetBool(name, out found, defval, maxdepth);
                if (found) return ret;
            }
            return defval;
        }

        public int GetInt(string name, int defval = -1, int maxdepth = -1)
        {
            bool found = false;
            return GetInt(name, out found, defval, maxdepth);
        }
        /// <summary>
        /// maxdepth counts levels below this object's members. A value of 0 inspects only the
        /// direct members, and 1 also inspects the members of their objects. A negative value only
        /// goes further below zero as it is decremented, so it never stops the search.
        /// </summary>
        public int GetInt(string name, out bool found, int defval = -1, int maxdepth = -1)
        {
            found = false;
            int ret;
            foreach (JsonNamedValue child in lItems)
            {
                ret = child.GetInt(name, out found, defval, maxdepth);
                if (found) return ret;
            }
            return defval;
        }

        public double GetDouble(string name, double defval = -1, int maxdepth = -1)
        {
            bool found = false;
            return GetDouble(name, out found, defval, maxdepth);
        }
        /// <summary>
        /// Ints count as matches here, because JsonNamedValue.GetDouble widens a jint.
        /// </summary>
        public double GetDouble(string name, out bool found, double defval = -1, int maxdepth = -1)
        {
            found = false;
            double ret;
            foreach (JsonNamedValue child in lItems)
            {
                ret = child.GetDouble(name, out found, defval, maxdepth);
                if (found) return ret;
            }
            return defval;
        }

        public string GetString(string name, string defval = "", int maxdepth = -1)
        {
            bool found = false;
            return GetString(name, out found, defval, maxdepth);
        }
        public string GetString(string name, out bool found, string defval = "", int maxdepth = -1)
        {
            found = false;
            string ret;
            foreach (JsonNamedValue child in lItems)
            {
                ret = child.GetString(name, out found, defval, maxdepth);
                if (found) return ret;
            }
            return defval;
        }

        public JsonNamedValue GetNamedValue(string name, int maxdepth = -1)
        {
            bool found = false;
            return GetNamedValue(name, out found, maxdepth);
        }
        /// <summary>
        /// Returns the first member in depth-first order whose name matches, whatever its value
        /// type, or null with found false. The result is the live node, so edits through it change
        /// this tree.
        /// </summary>
        public JsonNamedValue GetNamedValue(string name, out bool found, int maxdepth = -1)
        {
            found = false;
            JsonNamedValue ret;
            foreach (JsonNamedValue child in lItems)
            {
                ret = child.GetNamedValue(name, out found, maxdepth);
                if (found) return ret;
            }
            return null;
        }
        /// <summary>
        /// Collects at most one match per direct member, because each member's GetNamedValue stops
        /// at the first hit in its own subtree. {"x":1,"a":{"x":2}} yields both x nodes, but
        /// {"a":{"x":1,"b":{"x":2}}} yields only the first.
        /// </summary>
        public List<JsonNamedValue> GetAllNamedValues(string name, int maxdepth = -1)
        {
            List<JsonNamedValue> allValues = new List<JsonNamedValue>();
            bool found = false;
            foreach (JsonNamedValue child in lItems)
            {
                JsonNamedValue ret = child.GetNamedValue(name, out found, maxdepth);
                if (found) allValues.Add(ret);
            }
            return allValues;
        }

        /// <summary>
        /// Searches without a depth limit. It returns the member list of the first match only when
        /// that match holds an object, and null for any other type or for no match. The list
        /// returned is that object's own lItems, so adding to it changes the tree.
        /// </summary>
        public List<JsonNamedValue> GetList(string name)
        {
            bool found = false;
            JsonNamedValue ret = GetNamedValue(name, out found);
            if (found)
            {
                if (ret.Type == JValueType.jobject)
                {
                    return ((JsonObject)ret.jValue.item).lItems;
                }
            }
            return null;
        }

        

    }


    /// <summary>
    /// Pairs a member name with its value, and objects hold these in lItems. Each search checks
    /// this node's own name first; only if the value is an object does it hand off to JsonObject
    /// with maxdepth reduced by one. JsonObject then asks each member again, so the two classes
    /// recurse through each other.
    /// </summary>
    public class JsonNamedValue
    {
        public JsonValue jValue;

        /// <summary>
        /// Reports jnull when jValue is null. The search methods read jValue.type directly, so they
        /// need jValue to be set.
        /// </summary>
        public JValueType Type { get { if (jValue != null) return jValue.type; return JValueType.jnull; } }

        public string sName = string.Empty;

        /// <summary>
        /// The value is tagged as given without checking obj against type. AddNamedValue creates
        /// members through this.
        /// </summary>
        public JsonNamedValue(string name, object obj, JValueType type)
        {
            sName = name;
            jValue = new JsonValue(obj, type);
        }

        public JsonNamedValue()
        {
            jValue = new JsonValue();
        }


        /// <summary>
        /// Returns the text only for a string value. Any other type, including null, gives
        /// string.Empty rather than a conversion.
        /// </summary>
        public string GetString()
        {
            if (Type == JValueType.jstring)
            {
                return ((string)(jValue.item));
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces the text in place, but only on a string value. It throws rather than turning
        /// another type into a string.
        /// </summary>
        public void SetString(string str)
        {
            if (Type == JValueType.jstring)
            {
                jValue.item = str;
                return;
            }
            throw new Exception(string.Format("Invalid json operation: Tried to set to non-string object to string value in SetString(string str). Type: {0}, sName:{1}, new string value: {2}", Type, sName, str));
        }
        public JsonObject GetObject()
        {
            if (Type == JValueType.jobject)
            {
                return (JsonObject)(jValue.item);
            }
            return null;
        }

        /// <summary>
        /// Returns the object's live member list, so changes to it alter the tree, or null for any
        /// other type.
        /// </summary>
        public List<JsonNamedValue> GetObjectList()
        {
            if (Type == JValueType.jobject)
            {
                return ((JsonObject)jValue.item).lItems;
            }
            return null;
        }

        /// <summary>
        /// Returns the array's live element list, or null for any other type.
        /// </summary>
        public List<JsonValue> GetArrayList()
        {
            if (Type == JValueType.jarray)
            {
                return ((JsonArray)jValue.item).lArray;
            }
            return null;
        }

        /// <summary>
        /// Expects the reader at the opening quote of the name. Whitespace is allowed between the
        /// name and ':', and after the colon through ReadValue. The int from Read is compared with
        /// the code of ':', so end of input (-1) also fails the test.
        /// </summary>
        public static JsonNamedValue ReadNamedValue(ref TextReader stream)
        {
            JsonNamedValue item = new JsonNamedValue();
            item.sName = JsonHelper.ReadString(ref stream);

            JsonHelper.ReadWhiteSpace(ref stream);

            int c = stream.Read();
            if (c != ':')
            {
                throw new Exception(string.Format("Invalid json in ReadNamedValue(ref TextReader stream). Expected ':', got '{0}'", c));
            }

            item.jValue = JsonValue.ReadValue(ref stream);

            return item;
        }

        /// <summary>
        /// Gives "name":value with no spaces, escaping the name the same way as string values.
        /// </summary>
        public override string ToString()
        {
            return "\"" + JsonHelper.EscapeString(sName) + "\":" + jValue.ToString();
        }

        public void WriteJson(ref System.IO.TextWriter stream)
        {
            stream.Write("\"" + JsonHelper.EscapeString(sName) + "\":");
            jValue.WriteJson(ref stream);
        }

        /// <summary>
        /// Besides a jbool under the matching name, a jint of 0 or 1 is read as false or true. Any
        /// other int counts as not found, so a matching member holding 2 returns defval. maxdepth
        /// is checked only after this node's own name, so a depth of 0 still matches the node
        /// itself.
        /// </summary>
        public bool GetBool(string name, out bool found, bool defval = false, int maxdepth = -1)//use maxdepth = -1 for infinite depth
        {
            if (name == sName && jValue.type == JValueType.jbool)
            {
                found = true;
                return (bool)jValue.item;
            }
            if (name == sName && jValue.type == JValueType.jint)
            {
                int val = (int)jValue.item;
                if (val == 0)
                {
                    found = true;
                    return false;
                }
                if (val == 1)
                {
                    found = true;
                    return true;
                }
            }
            found = false;
            if (maxdepth == 0) return defval;
            if (jValue.type == JValueType.jobject)
            {
                JsonObject obj = (JsonObject)jValue.item;
                return obj.GetBool(name, out found, defval, maxdepth - 1);
            }
            return defval;
        }
        /// <summary>
        /// Follows the same rules as the bool overload above, returning defval, which may be null,
        /// when nothing matches.
        /// </summary>
        public bool? GetBool(string name, out bool found, bool? defval = null, int maxdepth = -1)//use maxdepth = -1 for infinite depth
        {
            if (name == sName && jValue.type == JValueType.jbool)
            {
                found = true;
                return (bool)jValue.item;
            }
            if (name == sName && jValue.type == JValueType.jint)
            {
                int val = (int)jValue.item;
                if (val == 0)
                {
                    found = true;
                    return false;
                }
                if (val == 1)
                {
                    found = true;
                    return true;
                }
            }
            found = false;
            if (maxdepth == 0) return defval;
            if (jValue.type == JValueType.jobject)
            {
                JsonObject obj = (JsonObject)jValue.item;
                return obj.GetBool(name, out found, defval, maxdepth - 1);
            }
            return defval;
        }
        public bool GetBool(string name, bool defval = false, int maxdepth = -1)
        {
            bool found = false;
            return GetBool(name, out found, defval, maxdepth);
        }
        public bool? GetBool(string name, bool? defval = null, int maxdepth = -1)
        {
            bool found = false;
            return GetBool(name, out found, defval, maxdepth);
        }
        /// <summary>
        /// Only a jint matches. A double such as 2.0 or a numeric string under the same name does
        /// not, and the search then goes into this value only if it is an object.
        /// </summary>
        public int GetInt(string name, out bool found, int defval = -1, int maxdepth = -1)
        {
            if (name == sName && jValue.type == JValueType.jint)
            {
                found = true;
                return (int)jValue.item;
            }
            found = false;
            if (maxdepth == 0) return defval;
            if (jValue.type == JValueType.jobject)
            {
                JsonObject obj = (JsonObject)jValue.item;
                return obj.GetInt(name, out found, defval, maxdepth - 1);
            }
            return defval;
        }
        public int GetInt(string name, int defval = -1, int maxdepth = -1)
        {
            bool found = false;
            return GetInt(name, out found, defval, maxdepth);
        }

        /// <summary>
        /// Accepts a jdouble or a jint under the matching name. An int is widened, so 3 comes back
        /// as 3.0.
        /// </summary>
        public double GetDouble(string name, out bool found, double defval = -1, int maxdepth = -1)
        {
            if (name == sName)
            {
                if (jValue.type == JValueType.jdouble)
                {
                    found = true;
                    return (double)jValue.item;
                }
                if (jValue.type == JValueType.jint)
                {
                    found = true;
                    return (int)jValue.item;
                }
            }
            found = false;
            if (maxdepth == 0) return defval;
            if (jValue.type == JValueType.jobject)
            {
                JsonObject obj = (JsonObject)jValue.item;
                return obj.GetDouble(name, out found, defval, maxdepth - 1);
            }
            return defval;
        }
        public double GetDouble(string name, double defval = -1, int maxdepth = -1)
        {
            bool found = false;
            return GetDouble(name, out found, defval, maxdepth);
        }
        /// <summary>
        /// Only jstring values match, and an int under the matching name is not turned into text.
        /// </summary>
        public string GetString(string name, out bool found, string defval = "", int maxdepth = -1)
        {
            if (name == sName && jValue.type == JValueType.jstring)
            {
                found = true;
                return (string)jValue.item;
            }
            found = false;
            if (maxdepth == 0) return defval;
            if (jValue.type == JValueType.jobject)
            {
                JsonObject obj = (JsonObject)jValue.item;
                return obj.GetString(name, out found, defval, maxdepth - 1);
            }
            return defval;
        }

        public string GetString(string name, string defval = "", int maxdepth = -1)
        {
            bool found = false;
            return GetString(name, out found, defval, maxdepth);
        }

        /// <summary>
        /// Matches on name alone, regardless of type, and returns this node itself, so the caller
        /// can read or change its value in place.
        /// </summary>
        public JsonNamedValue GetNamedValue(string name, out bool found, int maxdepth = -1)
        {
            if (name == sName)
            {
                found = true;
                return this;
            }
            found = false;
            if (maxdepth == 0) return null;
            if (jValue.type == JValueType.jobject)
            {
                JsonObject obj = (JsonObject)jValue.item;
                return obj.GetNamedValue(name, out found, maxdepth - 1);
            }
            return null;
        }
        public JsonNamedValue GetNamedValue(string name, int maxdepth = -1)
        {
            bool found = false;
            return GetNamedValue(name, out found, maxdepth);
        }

        /// <summary>
        /// Ignores this node's own name. It returns null when maxdepth is 0, an empty list when the
        /// value is not an object, and otherwise the JsonObject result, which holds at most one
        /// match per member.
        /// </summary>
        public List<JsonNamedValue> GetAllNamedValues(string name, int maxdepth = -1)
        {
            List<JsonNamedValue> allValues = new List<JsonNamedValue>();
            if (maxdepth == 0) return null;
            if (jValue.type == JValueType.jobject)
            {
                JsonObject obj = (JsonObject)jValue.item;
                List<JsonNamedValue> values = obj.GetAllNamedValues(name, maxdepth - 1);
                if (values != null)
                    allValues.AddRange(values);
            }
            return allValues;
        }

        /// <summary>
        /// Appends a new member to this node's object and returns it, so more members can be added
        /// into it if it is an object. The target must already hold an object, because any other
        /// type throws rather than being converted.
        /// </summary>
        public JsonNamedValue AddNamedValue(string name, object obj, JValueType type)
        {
            if (Type != JValueType.jobject)
            {
                throw new Exception(string.Format("Invalid json operation: tried adding NamedValue to non-object type in AddNamedValue(string name, object obj, JValueType type). This type: {0}, sName: {1}", Type, sName));
            }
            JsonObject tmp_jobject = (JsonObject)jValue.item;
            JsonNamedValue new_val = new JsonNamedValue(name, obj, type);
            tmp_jobject.Add(new_val);
            return new_val;
        }
        /// <summary>
        /// Works like JsonObject.GetList but honours maxdepth. Because GetNamedValue matches this
        /// node first, it returns this node's own member list when name equals sName.
        /// </summary>
        public List<JsonNamedValue> GetList(string name, int maxdepth = -1)
        {
            bool found = false;
            JsonNamedValue ret = GetNamedValue(name, out found, maxdepth);
            if (found)
            {
                if (ret.Type == JValueType.jobject)
                {
                    return ((JsonObject)ret.jValue.item).lItems;
                }
            }
            return null;
        }

        /// <summary>
        /// Handles members named name whose value is a non-empty string or an int: it finds the
        /// replacementList entry whose name equals that value's text and puts the entry's value in
        /// place. Only an object node gets past the guards, and maxdepth must be negative or at
        /// least 2, since an object reached with 1 returns false before its members are read.
        /// Example: name "ref" and list [{"x":5}] turn "ref":"x" into "ref":5, or "x":5 with
        /// keepid.
        /// </summary>
        public bool ReplaceObj(string name, List<JsonNamedValue> replacementList, ref string err, int maxdepth = -1, bool replaceAll = false, bool keepid = false)
        {
            //if a string named name is set to an attribute in replacementList, replace it
            if (maxdepth == 0) return false;
            if (Type == JValueType.jobject || Type == JValueType.jarray)//'this' should only be a container if we are to go deeper.
            {
                if (maxdepth == 1) return false;//dont return a 'not found', it was just not our concern
            }
            else
            {
                return false;
            }

            bool foundAndReplacedOne = false;
            List<JsonNamedValue> toEnumerate;
            if (Type == JValueType.jobject)
                toEnumerate = ((JsonObject)jValue.item).lItems;
            else
                return false;

            // A member whose name differs but holds an object is searched recursively with
            // maxdepth reduced by one, but a member with the matching name is never searched into.
            // Only the fields of members change and never lItems itself, so the foreach is not
            // disturbed.
            foreach (JsonNamedValue child in toEnumerate)
                if (child.sName == name)
                {
                    // id is the lookup key taken from the member's value: the string itself, or an
                    // int written in the invariant culture, so 7 gives "7". Other types leave id
                    // empty, and the member is skipped.
                    string id = "";

                    //get type string
                    if (child.Type == JValueType.jstring)
                        id = (string)child.jValue.item;
                    else if (child.Type == JValueType.jint)
                        id = ((int)child.jValue.item).ToString(CultureInfo.InvariantCulture);

                    if (!String.IsNullOrEmpty(id))
                    {
                        //look through replacementList to see if we find a match (if found, set val to its value, keep name)
                        bool found = false;
                        // With replaceAll set, the scan continues after a match, so a later entry
                        // with the same name replaces the value again.
                        foreach (JsonNamedValue newval in replacementList)
                            if (newval.sName == id)
                            {
                                //found match, replace it
                                if (keepid)
                                {
                                    // With keepid, the member is renamed to the id and gets a new
                                    // JsonValue around the entry's item. Without it, the member
                                    // shares the entry's own JsonValue, so later changes through
                                    // either are seen by both. In both cases an object or array
                                    // item is the same instance as in replacementList.
                                    child.sName = id;
                                    child.jValue = new JsonValue(newval.jValue.item, newval.jValue.type);
                                }
                                else
                                    child.jValue = newval.jValue;
                                
                                if (!replaceAll) return true;
                                found = true;
                                foundAndReplacedOne = true;
                            }
                        // err receives the id that found no entry. After several misses the last
                        // one is kept, and a later success does not clear it.
                        if (!found) err = id; //if we did not find a match, err = id
                    }

                }
                else//in case it was an object, perform recoursive again
                    if (child.Type == JValueType.jobject && child.ReplaceObj(name, replacementList, ref err,maxdepth-1,replaceAll,keepid))
                    if (replaceAll) foundAndReplacedOne = true;
                    else return true;
           
            // Reached only when replaceAll is true or nothing was replaced. False covers both
            // having no member named name and finding no matching entry.
            return foundAndReplacedOne;
        }

    }



}
