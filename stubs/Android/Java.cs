// Stands in for the Java runtime types that Xamarin.Android exposes (Java.Lang, Java.Lang.Reflect, Java.Util):
// Java.Lang.Object as the base of every Android peer, boxed values, Class/Method reflection, Locale.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>
        /// Always zero in this stub, unlike Xamarin.Android, where Handle is the JNI reference of
        /// the Java peer; no Java object stands behind it.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public Class Class => new Class(GetType());

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(long value) => new Long(value);
        public static explicit operator long(Object value) => value is Long l ? l.LongValue() : throw new ClassCastException();
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public sealed class Long : Object
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        public long LongValue() => value;
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class Boolean : Object
    {
        readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public bool BooleanValue() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null, System.Exception inner = null) : base(message, inner) { }
    }
    public class Exception : Throwable { public Exception(string message = null) : base(message) { } }
    public class RuntimeException : Exception { public RuntimeException(string message = null) : base(message) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message = null) : base(message) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message = null) : base(message) { } }
    public class ClassCastException : RuntimeException { public ClassCastException(string message = null) : base(message) { } }
    public class NoSuchMethodException : Exception { public NoSuchMethodException(string message = null) : base(message) { } }

    /// <summary>The Java class of a peer; methods are found by their Java (camelCase) names, hidden ones included.</summary>
    public sealed class Class : Object
    {
        readonly Type type;
        internal Class(Type type) { this.type = type; }
        public string Name => type.FullName;

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            int count = parameterTypes?.Length ?? 0;
            // Matches by name ignoring case and by parameter count only, and includes non-public
            // methods, unlike Java's getMethod, which matches the exact name and parameter types
            // of public methods.
            var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == count);
            if (method == null) throw new NoSuchMethodException(type.FullName + "." + name);
            return new Reflect.Method(method);
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo method;
        internal Method(MethodInfo method) { this.method = method; }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            object result;
            try { result = method.Invoke(obj, args?.Cast<object>().ToArray() ?? new object[0]); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
            return result switch
            {
                null => null,
                Java.Lang.Object o => o,
                bool b => new Java.Lang.Boolean(b),
                long l => new Java.Lang.Long(l),
                _ => new Java.Lang.String(result.ToString()),
            };
        }
    }
}

namespace Java.Util
{
    /// <summary>The device locale; by default this machine's current culture (en_US when it has none).</summary>
    public sealed class Locale : Java.Lang.Object
    {
        static Locale current;
        public Locale(string language, string country = "") { Language = language ?? ""; Country = country ?? ""; }
        public string Language { get; }
        public string Country { get; }

        public static Locale Default
        {
            get => current ??= FromCulture(CultureInfo.CurrentCulture);
            set => current = value;
        }

        static Locale FromCulture(CultureInfo culture)
        {
            var name = culture.Name;
            if (string.IsNullOrEmpty(name)) return new Locale("en", "US");
            var parts = name.Split('-');
            var country = parts.Length > 1 ? parts[parts.Length - 1] : "";
            return new Locale(parts[0], country.Length == 2 ? country.ToUpperInvariant() : "");
        }

        public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;
    }
}
