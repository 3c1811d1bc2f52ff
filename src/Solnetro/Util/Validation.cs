using System;

namespace Solnetro.Util
{
    /// <summary>
    /// 验证类。
    /// </summary>
    public static class Validation
    {
        /// <summary>
        /// 验证字符串是否合法。
        /// </summary>
        /// <param name="name">字符串名。</param>
        /// <param name="value">字符串。</param>
        /// <exception cref="ArgumentNullException">字符串为空引用。</exception>
        /// <exception cref="ArgumentException">字符串为空字符串。</exception>
        public static void CheckForEmptyString(string name, string value)
        {
            CheckForNullReference("name", name);
            CheckForNullReference(name, value);

            // Only zero length is rejected, so a whitespace-only string such as " " passes.
            if (value.Length == 0)
            {
                throw new ArgumentException(string.Format("{0}不能为空值。", name));
            }
        }

        /// <summary>
        /// 检查一个对象是否为空引用。
        /// </summary>
        /// <param name="name">对象名。</param>
        /// <param name="value">对象。</param>
        /// <exception cref="ArgumentNullException">如果value是空引用则抛出异常。</exception>
        public static void CheckForNullReference(string name, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(string.Format("{0}不能为空值。", name));

            }

            // Any non-null object passes, including an empty string or an empty array.
            if (value == null)
            {
                throw new ArgumentNullException(string.Format("{0}不能为空值。", name));
            }
        }

        /// <summary>
        /// 验证一个字节数组是否为非空数组。
        /// </summary>
        /// <param name="name">对象名。</param>
        /// <param name="bytes">字节数组。</param>
        /// <exception cref="ArgumentNullException">字节数组为空引用。</exception>
        /// <exception cref="ArgumentException">字节数组大小为0。</exception>
        public static void CheckForZeroBytes(string name, byte[] bytes)
        {
            // Byte arrays follow the generic array rules: null throws ArgumentNullException, and
            // length 0 throws ArgumentException.
            CheckForZeroArray(name, bytes);
        }

        /// <summary>
        /// 是否是非空数组。
        /// </summary>
        /// <typeparam name="T">数组的类型。</typeparam>
        /// <param name="name">数组名称。</param>
        /// <param name="value">数组。</param>
        /// <exception cref="ArgumentNullException">值是空引用。</exception>
        /// <exception cref="ArgumentException">值是空值。</exception>
        public static void CheckForZeroArray<T>(string name, T[] value)
        {
            CheckForNullReference(name, value);
            CheckForNullReference("name", name);

            // A single element is enough to pass.
            if (value.Length == 0)
            {
                throw new ArgumentException(string.Format("{0}应该包含至少一个byte", name));
            }
        }

        /// <summary>
        /// 数据类型是否匹配。
        /// </summary>
        /// <param name="type">类型。</param>
        /// <param name="value">值。</param>
        /// <exception cref="ArgumentNullException">value是空引用。</exception>
        /// <exception cref="ArgumentException">type与value的数据类型不匹配。</exception>
        public static void CheckExpectedType(Type type, object value)
        {
            CheckForNullReference("value", value);
            CheckForNullReference("type", type);

            // The runtime type must be the given type or derive from or implement it, so
            // typeof(object) accepts any non-null value. No conversion is applied: a boxed int
            // fails against typeof(long).
            if (!type.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentException(string.Format("{0}必须是{1}数据类型。", value, type));
            }
        }

        /// <summary>
        /// 枚举值是否存在。
        /// </summary>
        /// <param name="type">枚举类型。</param>
        /// <param name="name">名称。</param>
        /// <param name="value">值。</param>
        /// <exception cref="ArgumentNullException">参数是空引用。</exception>
        /// <exception cref="ArgumentException">参数值不在枚举类型的范围内。</exception>
        public static void CheckEnumeration(Type type, string name, Object value)
        {
            CheckForNullReference("type", type);
            CheckForNullReference("value", value);
            CheckForNullReference("name", name);

            // Enum.IsDefined matches single members only, so a combination such as 1|2 is rejected
            // unless some member equals 3.
            if (!Enum.IsDefined(type, value))
            {
                throw new ArgumentException(string.Format("枚举类型{0}中没有定义{1}", type, name), name);
            }
        }
        /// <summary>
        /// 检查值是否在限制范围。
        /// </summary>
        /// <typeparam name="T">值的类型。</typeparam>
        /// <param name="name">参数名。</param>
        /// <param name="value">数据。</param>
        /// <param name="min">最小值。</param>
        /// <param name="max">最大值。</param>
        /// <exception cref="ArgumentOutOfRangeException">值不在范围内。</exception>
        public static void CheckValueLimit<T>(string name, T value, T min, T max) where T : IComparable
        {
            CheckForNullReference("name", name);

            // Both bounds are inclusive: with min 1 and max 10, the values 1 and 10 pass while 0
            // and 11 throw. If min exceeds max, every value throws.
            if (value.CompareTo(min) < 0)
            {
                throw new ArgumentOutOfRangeException(name);
            }

            if (value.CompareTo(max) > 0)
            {
                throw new ArgumentOutOfRangeException(name);
            }
        }

        /// <summary>
        /// 检查值是否小于最小值。
        /// </summary>
        /// <typeparam name="T">值的类型。</typeparam>
        /// <param name="name">参数名。</param>
        /// <param name="value">数据。</param>
        /// <param name="min">最小值。</param>
        /// <exception cref="ArgumentOutOfRangeException">值不在范围内。</exception>
        public static void CheckValueMinLimit<T>(string name, T value, T min) where T : IComparable
        {
            CheckForNullReference("name", name);

            // A value equal to min passes.
            if (value.CompareTo(min) < 0)
            {
                throw new ArgumentOutOfRangeException(name);
            }
        }

        /// <summary>
        /// 检查值是否大于最大值。
        /// </summary>
        /// <typeparam name="T">值的类型。</typeparam>
        /// <param name="paraName">参数名。</param>
        /// <param name="value">数据。</param>
        /// <param name="max">最大值。</param>
        /// <exception cref="ArgumentOutOfRangeException">值不在范围内。</exception>
        public static void CheckValueMaxLimit<T>(string paraName, T value, T max) where T : IComparable
        {
            CheckForNullReference("paraName", paraName);

            // A value equal to max passes.
            if (value.CompareTo(max) > 0)
            {
                throw new ArgumentOutOfRangeException(paraName);
            }
        }

        /// <summary>
        /// The chars is unallowed char or name for storage.
        /// </summary>
        static string[] UnallowedChar = { "!", ":", "/", "\\" };

        /// <summary>
        /// Check the name for storage.
        /// </summary>
        public static void CheckStorageName(string name)
        {
            CheckForEmptyString("name", name);

            // A name of 32 characters passes; 33 throws.
            if (name.Length > 32)
            {
                throw new ArgumentException("存储对象或流对象命名错误：长度不能超过32", "name");
            }

            // Length is at least 1 after CheckForEmptyString, so name[0] exists. Characters with
            // code 32 or below are rejected, so a leading space also fails.
            if (name[0] <= 32)
            {
                throw new ArgumentException("存储对象或流对象命名错误：首字母不能小于32", "name");
            }

            // Only these exact names are reserved; "..." or ".a" passes this check.
            if (name == "." || name == "..")
            {
                throw new ArgumentException("存储对象或流对象命名错误：.和..被保留", "name");
            }

            // A listed character anywhere in the name rejects it, not only at the start.
            foreach (string unallowedChar in UnallowedChar)
            {
                if (name.Contains(unallowedChar))
                {
                    throw new ArgumentException("存储对象或流对象命名错误：'/','\\',':','!'", "name");
                }
            }
        }
    }
}
