// Stands in for the Norrovia platform (Norrovia.Core): argument checks and value conversion.
using System;
using System.Globalization;

namespace Norrovia.Core
{
    /// <summary>
    /// Provides guard clauses.
    /// </summary>
    public static class Ensure
    {
        /// <summary>
        /// Guards method arguments.
        /// </summary>
        public static class Argument
        {
            /// <summary>
            /// Throws <see cref="ArgumentNullException"/> naming <paramref name="name"/> when <paramref name="value"/> is null.
            /// </summary>
            public static void NotNull(object value, string name)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(name);
                }
            }

            /// <summary>
            /// Throws <see cref="ArgumentNullException"/> naming <paramref name="name"/> when <paramref name="value"/> is null or empty.
            /// </summary>
            public static void NotNullOrEmpty(string value, string name)
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException(name, $"'{name}' cannot be empty.");
                }
            }
        }
    }

    /// <summary>
    /// Converts database and other values; null and <see cref="DBNull"/> give the type's empty value.
    /// </summary>
    public static class Converter
    {
        public static string ToString(object value)
        {
            return IsNull(value) ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static int ToInt32(object value)
        {
            return IsNull(value) ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateTime(object value)
        {
            return IsNull(value) ? DateTime.MinValue : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts <paramref name="value"/> to <typeparamref name="T"/>; false when the enum does not define it.
        /// </summary>
        public static bool TryParseEnum<T>(int value, out T result) where T : struct, Enum
        {
            result = (T)Enum.ToObject(typeof(T), value);
            return Enum.IsDefined(typeof(T), result);
        }

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }
    }
}
