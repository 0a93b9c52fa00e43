/*
 * General helpers: GUID creation, a random integer from a cryptographic generator, Swap, and
 * reflection helpers. The reflection helpers follow dotted property paths such as "A.B.C" one
 * public property at a time, looking each name up on the declared type of the previous property.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;

namespace Gravity
{
    public static class Utility
    {
        public static Guid GenerateGuid()
        {
            return Guid.NewGuid();
        }

        public static string GenerateGuidString()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Four random bytes are read in machine byte order, so any int, negatives included, can
        /// result.
        /// </summary>
        public static int GenerateRandomInt32()
        {
            byte[] b = new byte[4];

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(b);
            }

            return BitConverter.ToInt32(b, 0);
        }

        /// <summary>
        /// Returns the last property on the path, or null at the first name not found; the empty
        /// string is such a name. Lookups use declared types, so for "Owner.Name" Name is found
        /// only if Owner's declared type has it.
        /// </summary>
        public static PropertyInfo FindProperty(Type type, string propertyName)
        {
            var names = propertyName.Split('.');

            PropertyInfo propInfo = null;
            foreach (var name in names)
            {
                propInfo = type.GetProperty(name);
                if (propInfo == null) return null;
                type = propInfo.PropertyType;
            }

            return propInfo;
        }

        /// <summary>
        /// Throws when a name is missing; once an intermediate value is null, the walk keeps
        /// checking names but returns null.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null) throw new ArgumentNullException("obj is null");
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName is null");

            var names = propertyName.Split('.');

            object value = obj;
            Type type = obj.GetType();

            foreach (var name in names)
            {
                PropertyInfo propInfo = type.GetProperty(name);
                if (propInfo == null) throw new ArgumentException(string.Format("Failed to find property {0} in {1}", propertyName, obj));

                if (value != null)
                {
                    value = propInfo.GetValue(value, null);
                }

                type = propInfo.PropertyType;
            }

            return value;
        }

        /// <summary>
        /// lastValue ends as the owner of the final property: for "A.B" the loop leaves it at obj.A
        /// and B is set on that. Returns false when that owner is null, for example when obj.A is
        /// null.
        /// </summary>
        public static bool SetPropertyValue(object obj, string propertyName, object value)
        {
            if (obj == null) throw new ArgumentNullException("obj is null");
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName is null");

            var names = propertyName.Split('.');

            Type type = obj.GetType();
            object currentValue = obj;
            object lastValue = null;
            PropertyInfo propInfo = null;

            foreach (var name in names)
            {
                propInfo = type.GetProperty(name);
                if (propInfo == null) throw new ArgumentException(string.Format("Failed to find property {0} in {1}", propertyName, obj));

                lastValue = currentValue;

                if (currentValue != null)
                {
                    currentValue = propInfo.GetValue(currentValue, null);
                }

                type = propInfo.PropertyType;
            }

            if (lastValue == null)
                return false;

            propInfo.SetValue(lastValue, value, null);
            return true;
        }

        /// <summary>
        /// Finds public or non-public instance methods only, not static ones; returns null when
        /// none matches.
        /// </summary>
        public static MethodInfo GetMethod(Type type, string name)
        {
            return type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;

            lhs = rhs;
            rhs = temp;
        }
    }
}
