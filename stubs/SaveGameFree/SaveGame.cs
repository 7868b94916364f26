// Plain stand-in of SaveGameFree's SaveGame: each identifier is one JSON file (Newtonsoft.Json)
// under Application.persistentDataPath. Objects are written field by field, so the project's
// classes with private setters and no parameterless constructor round-trip; references to
// engine objects inside them are left out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BayatGames.SaveGameFree
{
    public static class SaveGame
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        static string PathOf(string identifier) => Path.Combine(UnityEngine.Application.persistentDataPath, identifier);

        public static void Save<T>(string identifier, T obj)
        {
            Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
            File.WriteAllText(PathOf(identifier), JsonConvert.SerializeObject(obj, typeof(T), settings));
        }

        public static T Load<T>(string identifier) => Load(identifier, default(T));

        /// <summary>The default when nothing was saved under the identifier.</summary>
        public static T Load<T>(string identifier, T defaultValue) =>
            File.Exists(PathOf(identifier)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(identifier)), settings) : defaultValue;

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.PropertyName = member.Name.StartsWith("<") ? member.Name.Substring(1, member.Name.IndexOf('>') - 1) : member.Name;
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type type)
            {
                JsonObjectContract c = base.CreateObjectContract(type);
                c.DefaultCreator = () => FormatterServices.GetUninitializedObject(type);
                return c;
            }
        }
    }
}
