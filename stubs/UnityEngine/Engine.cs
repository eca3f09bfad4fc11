// Stand-in for the Unity engine's HumanPose, JsonUtility, Time and Application: not the engine.
// Only the members that this project calls, written from those callers.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public struct HumanPose
    {
        public Vector3 bodyPosition;
        public Quaternion bodyRotation;
        public float[] muscles;
    }

    /// <summary>
    /// The engine's muscle solver is not rebuilt: the pose is kept with the root transform, so
    /// another handler on the same root reads back what was set, as it would from the bones.
    /// </summary>
    public class HumanPoseHandler : IDisposable
    {
        private static readonly ConditionalWeakTable<Transform, object> Poses = new ConditionalWeakTable<Transform, object>();

        private readonly Transform _root;

        public HumanPoseHandler(Avatar avatar, Transform root)
        {
            _root = root;
        }

        public void SetHumanPose(ref HumanPose humanPose)
        {
            var kept = humanPose;
            kept.muscles = (float[])humanPose.muscles?.Clone();
            Poses.AddOrUpdate(_root, kept);
        }

        public void GetHumanPose(ref HumanPose humanPose)
        {
            if (Poses.TryGetValue(_root, out var kept))
            {
                humanPose = (HumanPose)kept;
                humanPose.muscles = (float[])humanPose.muscles?.Clone();
            }
        }

        /// <summary>
        /// Nothing native is held here: the kept pose stays with the root.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Null or empty text gives default; keys are case-sensitive. As in the engine, whose
        /// serializer holds no nulls, a missing or null string, array, list or [Serializable] class
        /// field comes back empty.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
                return default(T);
            T result = JsonSerializer.Deserialize<T>(json, Options);
            Fill(result);
            return result;
        }

        private static void Fill(object obj)
        {
            if (obj == null || obj is string || obj.GetType().IsValueType)
                return;
            if (obj is IList list)
            {
                foreach (var item in list)
                    Fill(item);
                return;
            }
            foreach (var field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = field.FieldType;
                if (field.GetValue(obj) == null)
                {
                    if (type == typeof(string))
                        field.SetValue(obj, "");
                    else if (type.IsArray)
                        field.SetValue(obj, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsDefined(typeof(SerializableAttribute), false))
                        field.SetValue(obj, Activator.CreateInstance(type));
                }
                Fill(field.GetValue(obj));
            }
        }
    }

    public static class Time
    {
        private static readonly DateTime Started = Process.GetCurrentProcess().StartTime;

        public static float realtimeSinceStartup => (float)(DateTime.Now - Started).TotalSeconds;
    }

    public static class Application
    {
        /// <summary>
        /// The current directory's Assets folder, with '/' separators, as the editor has it.
        /// </summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
    }
}
