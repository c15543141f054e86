// Stand-in for the Unity engine's serialization (JsonUtility, Resources), inspector attributes and
// the plain components the scripts name (Collider). JsonUtility writes and reads public and
// [SerializeField] fields (not properties), as the engine does; Newtonsoft does the work.
// Resources.Load reads "<path>.json" from a folder named Resources beside the program or under
// the working directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        internal static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                            && (!typeof(Object).IsAssignableFrom(f.FieldType) || typeof(ScriptableObject).IsAssignableFrom(f.FieldType))));
                return fields;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.PropertyName = member.Name;
                p.Readable = p.Writable = true;
                p.Ignored = false;
                p.Required = Required.Default;
                return p;
            }
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // The program folder is searched before the working directory, each through every
            // nested Resources folder, and the first matching file wins; Unity loads built assets
            // instead.
            foreach (var root in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
                try
                {
                    foreach (var dir in Directory.EnumerateDirectories(root, "Resources", SearchOption.AllDirectories))
                    {
                        var file = Path.Combine(dir, path + ".json");
                        if (File.Exists(file)) return (T)JsonUtility.FromJson(File.ReadAllText(file), typeof(T));
                    }
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            return null;
        }
    }

    /// <summary>
    /// Unlike Unity's Collider, this one has no shape, bounds or physics.
    /// </summary>
    public class Collider : Component { }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// The limits are discarded here; Unity's RangeAttribute keeps them in its min and max fields,
    /// and its HeaderAttribute keeps its text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
    // The stand-in calls no such method by itself: the scripts' callers load lazily.
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
