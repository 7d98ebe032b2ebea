using System.Linq;
using System.Reflection;

namespace ALBELOR.Sys
{
    /// <summary>
    /// Reads, writes and calls public members by name at run time. Names ignore case; a dotted
    /// path such as "Customer.Address.City" goes through several objects.
    /// </summary>
    public static class Latebound
    {
        /// <summary>
        /// Stands for "no binding": a source that names nothing.
        /// </summary>
        public static readonly object Empty = new object();

        /// <summary>
        /// Returned when a name is not a member of the object.
        /// </summary>
        public static readonly object NotFound = new object();

        const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Null when the member is missing.
        /// </summary>
        public static object GetValue(object obj, string name)
        {
            var value = GetResolvedValue(obj, name);
            return value == NotFound ? null : value;
        }

        /// <summary>
        /// A null object on the way gives null; a missing member gives NotFound.
        /// </summary>
        public static object GetResolvedValue(object obj, string path)
        {
            foreach (var name in path.Split('.'))
            {
                if (obj == null)
                    return null;
                var member = GetMember(obj.GetType(), name);
                if (member == null)
                    return NotFound;
                obj = member is PropertyInfo property ? property.GetValue(obj, null) : ((FieldInfo)member).GetValue(obj);
            }
            return obj;
        }

        /// <summary>
        /// Sets the last member of the path, converting the value to its type when needed; returns
        /// the value, or NotFound when there is no such writable member.
        /// </summary>
        public static object SetResolvedValue(object obj, string path, object value)
        {
            if (!ResolveParent(ref obj, ref path))
                return NotFound;
            switch (GetMember(obj.GetType(), path))
            {
                case PropertyInfo property when property.CanWrite:
                    property.SetValue(obj, ConvertTo(value, property.PropertyType), null);
                    return value;
                case FieldInfo field when !field.IsInitOnly:
                    field.SetValue(obj, ConvertTo(value, field.FieldType));
                    return value;
                default:
                    return NotFound;
            }
        }

        /// <summary>
        /// The declared type of the member at the path, asking an IValueType object first; null
        /// when unknown.
        /// </summary>
        public static Type GetValueType(object obj, string path)
        {
            if (!ResolveParent(ref obj, ref path))
                return null;
            if (obj is IValueType valueType)
                return valueType.GetValueType(path);
            return GetMember(obj.GetType(), path) switch
            {
                PropertyInfo property => property.PropertyType,
                FieldInfo field => field.FieldType,
                _ => null
            };
        }

        /// <summary>
        /// Calls a public method with this name that takes one argument of the argument's type;
        /// NotFound when there is none.
        /// </summary>
        public static object Call(object obj, string name, object arg)
        {
            var method = obj.GetType().GetMethods(MemberFlags).FirstOrDefault(m =>
                string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                && m.GetParameters().Length == 1
                && (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)));
            if (method == null)
                return NotFound;
            return method.Invoke(method.IsStatic ? null : obj, new[] { arg });
        }

        static bool ResolveParent(ref object obj, ref string path)
        {
            var i = path.LastIndexOf('.');
            if (i >= 0)
            {
                obj = GetResolvedValue(obj, path.Substring(0, i));
                path = path.Substring(i + 1);
            }
            return obj != null && obj != NotFound;
        }

        static MemberInfo GetMember(Type type, string name)
        {
            var property = type.GetProperties(MemberFlags).FirstOrDefault(p => p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return (MemberInfo)property ?? type.GetField(name, MemberFlags);
        }

        static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
