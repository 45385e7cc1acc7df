/*
 * Reflection helpers that look up a public property by exact, case-sensitive name on an object's
 * runtime type rather than its declared type.
 */
using PrinoZa.Interfaces;
using System.Reflection;

namespace PrinoZa.Base {
    public static class DataUtilities {
        public static bool HasProperty(this object objectToCheck, string propertyName) {
            var type = objectToCheck.GetType();
            return type.GetProperty(propertyName) != null;
        }

        public static PropertyInfo GetProperty(this object objectToCheck, string propertyName) {
            var type = objectToCheck.GetType();
            return type.GetProperty(propertyName);
        }
    }
}
