/*
 * Reads a public property by a dotted path through reflection, resolving each segment in turn.
 */
namespace NEATVisuals {
    using System;
    using System.Linq;
    using System.Reflection;

    public static class ObjectExtensions
    {
        public static TRet GetPropertyValue<TRet>(this object obj, string propertyPathName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            string[] parts = propertyPathName.Split('.');
            string propertyName = propertyPathName;
            object o = obj;

            // For "A.B.C" the prefix "A.B" is resolved recursively and C is then read from that
            // result.
            if (parts.Length > 1)
            {
                propertyName = parts[parts.Length - 1];
                parts = parts.TakeWhile((p, i) => i < parts.Length - 1).ToArray();
                string path = string.Join(".", parts);
                o = obj.GetPropertyValue<object>(path);
            }
            Type objType = o.GetType();
            // An unknown name makes GetProperty return null, so this line throws.
            return (TRet)objType.GetProperty(propertyName).GetValue(o, null);
        }
    }
}
