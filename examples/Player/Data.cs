// For scene builders (playerB too): Data.Load<T>(file) reads src/Data/<file> (copied next to the assembly
// as Data/<file>) and returns a fresh T each call: T may be a ScriptableObject (CreateInstance + PopulateObject),
// an array of them, or any plain type (arrays of classes/structs). In the JSON a Sprite/Texture2D may be a
// name string, an AudioClip/VideoClip {"name": ..., "length": seconds}; null or missing Sprite fields of a
// loaded ScriptableObject get a Build.Blank placeholder. Example: Data.Load<RankData[]>("ranks.json").
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Video;

namespace Player
{
    public static class Data
    {
        static readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            Converters = { new BlankConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Data");

        public static T Load<T>(string file)
        {
            if (!texts.TryGetValue(file, out string json))
            {
                json = File.ReadAllText(Path.Combine(Folder, file));
                texts[file] = json;
            }
            return (T)Read(JToken.Parse(json), typeof(T));
        }

        static object Read(JToken token, Type type)
        {
            if (type.IsArray && typeof(ScriptableObject).IsAssignableFrom(type.GetElementType()))
            {
                JArray items = (JArray)token;
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Read(items[i], type.GetElementType()), i);
                }
                return array;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(token.ToString(), asset, settings);
                BlankSprites(asset);
                return asset;
            }
            return token.ToObject(type, JsonSerializer.Create(settings));
        }

        static void BlankSprites(ScriptableObject asset)
        {
            for (Type t = asset.GetType(); t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType == typeof(Sprite) && f.GetValue(asset) == null)
                    {
                        f.SetValue(asset, Build.Blank(t.Name + "." + f.Name));
                    }
                }
            }
        }

        /// <summary>Art in the data is blank: sprites and textures by name, clips by name and length.</summary>
        class BlankConverter : JsonConverter
        {
            public override bool CanConvert(Type type)
            {
                return type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(AudioClip) || type == typeof(VideoClip);
            }

            public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.Null)
                {
                    return null;
                }
                string name = token.Type == JTokenType.Object ? (string)token["name"] ?? "blank" : token.ToString();
                float length = token.Type == JTokenType.Object ? (float?)token["length"] ?? 1f : 1f;
                if (type == typeof(AudioClip))
                {
                    return AudioClip.Blank(name, length);
                }
                if (type == typeof(VideoClip))
                {
                    return VideoClip.Blank(name, length);
                }
                if (type == typeof(Texture2D))
                {
                    return new Texture2D(1, 1) { name = name };
                }
                return Build.Blank(name);
            }

            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
