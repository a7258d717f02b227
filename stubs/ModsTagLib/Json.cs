// Stand-in for ModsTagLib's JSON layer (ModsTagLib.NewtonsoftJson.Linq, JExtend): thin wrappers that
// hand on to Newtonsoft.Json.Linq; a missing or unreadable value reads as the caller's default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NJ = Newtonsoft.Json.Linq;

namespace ModsTagLib.NewtonsoftJson.Linq
{
    public class JToken
    {
        internal readonly NJ.JToken Token;

        internal JToken(NJ.JToken token) => Token = token;

        internal static JToken Wrap(NJ.JToken token)
            => token is NJ.JObject o ? new JObject(o) : token is NJ.JArray a ? new JArray(a) : new JToken(token);

        /// <summary>
        /// The value as an object; anything that is not an object gives an empty one.
        /// </summary>
        public JObject ToObject() => new JObject(Token as NJ.JObject ?? new NJ.JObject());

        /// <summary>
        /// For T = object a plain value gives its own value (string, long, bool, double ...).
        /// </summary>
        public T ToValue<T>()
            => Token is NJ.JValue v && typeof(T) == typeof(object) ? (T)v.Value : Token.ToObject<T>();

        internal static T Read<T>(NJ.JToken token, T defaultValue)
        {
            if (token == null || token.Type == NJ.JTokenType.Null) return defaultValue;
            try { return token.ToObject<T>(); }
            catch (Exception) { return defaultValue; }
        }

        public override string ToString() => Token.ToString();
    }

    public class JObject : JToken, IEnumerable<KeyValuePair<string, JToken>>
    {
        internal NJ.JObject Obj => (NJ.JObject)Token;

        public JObject() : base(new NJ.JObject()) { }
        internal JObject(NJ.JObject obj) : base(obj) { }

        public int Count => Obj.Count;

        public void Add(string key, string v) => Obj[key] = v;
        public void Add(string key, bool v) => Obj[key] = v;
        public void Add(string key, int v) => Obj[key] = v;
        public void Add(string key, float v) => Obj[key] = v;
        public void Add(string key, JObject v) => Obj[key] = v.Token;
        public void Add(string key, JArray v) => Obj[key] = v.Token;

        public T GetValue<T>(string key) => Read(Obj[key], default(T));
        public T GetValue<T>(string key, T defaultValue) => Read(Obj[key], defaultValue);

        /// <summary>
        /// The object under key (live), or a new empty one when the key is missing or not an object.
        /// </summary>
        public JObject GetObject(string key) => new JObject(Obj[key] as NJ.JObject ?? new NJ.JObject());

        /// <summary>
        /// The array under key (live), or a new empty one when the key is missing or not an array.
        /// </summary>
        public JArray GetArray(string key) => new JArray(Obj[key] as NJ.JArray ?? new NJ.JArray());

        public IEnumerator<KeyValuePair<string, JToken>> GetEnumerator()
        {
            foreach (var p in Obj)
                yield return new KeyValuePair<string, JToken>(p.Key, Wrap(p.Value));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class JArray : JToken, IEnumerable<JToken>
    {
        internal NJ.JArray Arr => (NJ.JArray)Token;

        public JArray() : base(new NJ.JArray()) { }
        internal JArray(NJ.JArray arr) : base(arr) { }

        public int Count => Arr.Count;

        public void Add(string v) => Arr.Add(v);
        public void Add(int v) => Arr.Add(v);

        /// <summary>
        /// The item at index, or defaultValue when the index is out of range, the item is null or
        /// does not convert.
        /// </summary>
        public T GetValue<T>(int index, T defaultValue)
            => index >= 0 && index < Arr.Count ? Read(Arr[index], defaultValue) : defaultValue;

        public IEnumerator<JToken> GetEnumerator()
        {
            foreach (var t in Arr)
                yield return Wrap(t);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace ModsTagLib.Unity
{
    using ModsTagLib.NewtonsoftJson.Linq;

    public static class JExtend
    {
        /// <summary>
        /// The JSON object in the file; a missing or empty file gives an empty object.
        /// </summary>
        public static JObject Load(string path)
        {
            if (!File.Exists(path)) return new JObject();
            var text = File.ReadAllText(path);
            return string.IsNullOrWhiteSpace(text) ? new JObject() : new JObject(NJ.JObject.Parse(text));
        }

        public static void Save(JObject obj, string path)
        {
            var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(path, obj.Obj.ToString(Newtonsoft.Json.Formatting.Indented));
        }
    }
}
