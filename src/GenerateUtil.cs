/*
 * Creates an object by attribute lookup: it walks every public type of every loaded assembly and
 * instantiates the first one that is assignable to T and carries an AvatarFlag whose
 * AvatarPlayerType equals flag.
 */
using System;

namespace AvatarPlayer
{
    internal static class GenerateUtil
    {
        internal static T GetInstance<T>(string flag)
        {
            foreach (var ass in AppDomain.CurrentDomain.GetAssemblies())
            {
                var objTypes = ass.GetExportedTypes();
                foreach (var objType in objTypes)
                {
                    if (typeof(T).IsAssignableFrom(objType))
                    {
                        foreach (var attr in objType.GetCustomAttributes(true))
                        {
                            if (attr is AvatarFlag attribute)
                            {
                                if (attribute.AvatarPlayerType == flag)
                                {
                                    // CreateInstance by full name needs a public parameterless
                                    // constructor.
                                    return (T)objType.Assembly.CreateInstance(objType.FullName);
                                }
                            }
                        }
                    }
                }
            }

            // With no match the result is default(T), null for reference types, so callers must
            // handle null.
            return default(T);
        }
    }
}
