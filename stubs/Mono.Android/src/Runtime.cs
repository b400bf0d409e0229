// Stand-in for the JNI plumbing of Mono.Android (Android.Runtime, Java.Interop): handles are keys of an
// in-process table; a call through a binding can't reach Java and answers plainly (void, false, 0, an
// empty collection for a java.util collection, null otherwise).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Java.Interop;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor
        | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    public static class ResourceIdManager
    {
        // Resource ids are compile-time constants here: nothing to update.
        public static void UpdateIdValues()
        {
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// The delegate is returned unwrapped, so an exception it throws reaches its caller
        /// directly, unlike Mono.Android, which wraps it with an exception handler for calls coming
        /// from Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg)
        {
            return dlg;
        }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public struct JValue
    {
        private readonly IntPtr _l;
        private readonly long _j;

        public JValue(IntPtr value)
        {
            _l = value;
            _j = 0;
        }

        public JValue(int value)
        {
            _l = IntPtr.Zero;
            _j = value;
        }

        public JValue(IJavaObject value)
        {
            _l = value?.Handle ?? IntPtr.Zero;
            _j = 0;
        }
    }

    public static class JNIEnv
    {
        private static readonly Dictionary<IntPtr, object> s_refs = new Dictionary<IntPtr, object>();
        private static long s_next = 0x1000;

        /// <summary>
        /// A handle is only a counter stepped by 4 from 0x1000 and used as a table key; a null
        /// value gets IntPtr.Zero and no entry.
        /// </summary>
        internal static IntPtr NewRef(object value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            var handle = new IntPtr(Interlocked.Add(ref s_next, 4));
            lock (s_refs)
            {
                s_refs[handle] = value;
            }
            return handle;
        }

        // A managed peer is held weakly: its handle does not keep it alive.
        internal static void Bind(IntPtr handle, object value)
        {
            lock (s_refs)
            {
                s_refs[handle] = new WeakReference(value);
            }
        }

        internal static object Lookup(IntPtr handle)
        {
            lock (s_refs)
            {
                var value = s_refs.TryGetValue(handle, out var found) ? found : null;
                return value is WeakReference peer ? peer.Target : value;
            }
        }

        /// <summary>
        /// With a transfer, the entry is removed after the lookup unless it holds a bound
        /// Java.Lang.Object peer, so a peer's handle survives; Mono.Android deletes a transferred
        /// reference whatever it refers to.
        /// </summary>
        internal static object Take(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = Lookup(handle);
            if (transfer != JniHandleOwnership.DoNotTransfer && !(value is Java.Lang.Object))
            {
                DeleteLocalRef(handle);
            }
            return value;
        }

        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (s_refs)
            {
                s_refs.Remove(handle);
            }
        }

        /// <summary>
        /// Global and local references share one table here, so deleting either kind removes the
        /// same entry; JNI keeps the two kinds apart.
        /// </summary>
        public static void DeleteGlobalRef(IntPtr handle)
        {
            DeleteLocalRef(handle);
        }

        /// <summary>
        /// Each call makes a new handle for the object. For a peer that Bind holds weakly, the new
        /// entry holds it strongly.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr handle)
        {
            return NewRef(Lookup(handle));
        }

        public static IntPtr NewString(string text)
        {
            return NewRef(text);
        }

        public static string GetString(IntPtr handle, JniHandleOwnership transfer)
        {
            return Take(handle, transfer) as string;
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value)
        {
            return value == null ? IntPtr.Zero : NewRef(value);
        }

        // A class reference is the Java class name.
        public static IntPtr GetObjectClass(IntPtr handle)
        {
            return NewRef(JavaClassName(Lookup(handle)?.GetType()));
        }

        /// <summary>
        /// The check walks the managed type's base classes and interfaces by their Register names.
        /// A type without one counts as java/lang/Object, so any live object is an instance of that
        /// class, while a JVM checks the Java class itself.
        /// </summary>
        public static bool IsInstanceOf(IntPtr handle, IntPtr klass)
        {
            var type = Lookup(handle)?.GetType();
            var name = Lookup(klass) as string;
            if (type == null || name == null)
            {
                return false;
            }
            return type.GetInterfaces().Concat(Ancestors(type)).Any(t => JavaClassName(t) == name);
        }

        public static string GetClassNameFromInstance(IntPtr handle)
        {
            return JavaClassName(Lookup(handle)?.GetType())?.Replace('/', '.');
        }

        /// <summary>
        /// Any name and signature give a handle, with no check that the method exists, whereas
        /// JNI's GetMethodID throws NoSuchMethodError for an unknown method.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr klass, string name, string signature)
        {
            return NewRef(name + "." + signature);
        }

        // The Java method is out of reach: nothing runs.
        public static unsafe void CallVoidMethod(IntPtr handle, IntPtr method, JValue* args)
        {
        }

        private static IEnumerable<Type> Ancestors(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                yield return t;
            }
        }

        private static string JavaClassName(Type type)
        {
            if (type == null)
            {
                return null;
            }
            return type.GetCustomAttribute<RegisterAttribute>(false)?.Name ?? "java/lang/Object";
        }
    }

    public class JavaList : Collection<object>
    {
        public JavaList()
        {
        }

        public JavaList(IEnumerable items) : base(items.Cast<object>().ToList())
        {
        }

        /// <summary>
        /// Unless the stored value is itself a JavaList, the result is a managed copy of its items
        /// rather than a live view of a Java list.
        /// </summary>
        public static IList FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = JNIEnv.Take(handle, transfer);
            return value == null ? null : value as JavaList ?? new JavaList((IEnumerable)value);
        }
    }

    public class JavaList<T> : Collection<T>
    {
        public JavaList()
        {
        }

        public JavaList(IEnumerable<T> items) : base(items.ToList())
        {
        }

        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            var value = JNIEnv.Take(handle, transfer);
            return value == null ? null : value as JavaList<T> ?? new JavaList<T>(((IEnumerable)value).Cast<T>());
        }

        public static IntPtr ToLocalJniHandle(IList<T> items)
        {
            return items == null ? IntPtr.Zero : JNIEnv.NewRef(new JavaList<T>(items));
        }
    }

    public class JavaSet : Collection<object>
    {
        /// <summary>
        /// The set is stored as a JavaList of the distinct items, compared by default equality, not
        /// as a Java set.
        /// </summary>
        public static IntPtr ToLocalJniHandle(ICollection items)
        {
            return items == null ? IntPtr.Zero : JNIEnv.NewRef(new JavaList(items.Cast<object>().Distinct()));
        }
    }
}

namespace Java.Interop
{
    using Android.Runtime;

    public interface IJavaPeerable : IDisposable
    {
        JniObjectReference PeerReference { get; }
    }

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        private readonly IntPtr _l;
        private readonly long _j;

        public JniArgumentValue(IntPtr value)
        {
            _l = value;
            _j = 0;
        }

        public JniArgumentValue(int value)
        {
            _l = IntPtr.Zero;
            _j = value;
        }

        public JniArgumentValue(long value)
        {
            _l = IntPtr.Zero;
            _j = value;
        }

        public JniArgumentValue(IJavaPeerable value)
        {
            _l = value?.PeerReference.Handle ?? IntPtr.Zero;
            _j = 0;
        }
    }

    public class JniType
    {
        internal JniType(string name)
        {
            Name = name;
            PeerReference = new JniObjectReference(JNIEnv.NewString(name));
        }

        public string Name { get; }
        public JniObjectReference PeerReference { get; }
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniType(jniPeerTypeName);
            InstanceMethods = new JniInstanceMethods();
            StaticMethods = new JniStaticMethods();
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniType JniPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }

        // What the unreachable Java side answers: an empty collection for a java.util collection,
        // null for any other object.
        internal static JniObjectReference PlainAnswer(string encodedMember)
        {
            // For "(I)Ljava/util/List;" the text after the last ')' is "Ljava/util/List;", which
            // gives a handle to a new empty JavaList; "()V" gives "V" and the default, zero
            // reference.
            var returnType = encodedMember.Substring(encodedMember.LastIndexOf(')') + 1);
            switch (returnType)
            {
                case "Ljava/util/List;":
                case "Ljava/util/Set;":
                case "Ljava/util/Collection;":
                    return new JniObjectReference(JNIEnv.NewRef(new JavaList()));
                default:
                    return default;
            }
        }
    }

    public unsafe class JniInstanceMethods
    {
        // A new Java peer: a fresh handle that SetHandle binds to the managed object.
        public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
        {
            return new JniObjectReference(JNIEnv.NewRef(declaringType));
        }

        public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
        {
        }

        public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            return JniPeerMembers.PlainAnswer(encodedMember);
        }

        public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
        }

        public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            return false;
        }

        public void InvokeAbstractVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
        }

        public int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            return 0;
        }

        public long InvokeAbstractInt64Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            return 0;
        }

        public JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
        {
            return JniPeerMembers.PlainAnswer(encodedMember);
        }
    }

    public unsafe class JniStaticMethods
    {
        public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters)
        {
            return JniPeerMembers.PlainAnswer(encodedMember);
        }
    }

    public static class TypeManager
    {
        private static readonly List<string> s_packages = new List<string>();

        /// <summary>
        /// The lookups are ignored and the package names are only collected, whereas Mono.Android
        /// uses those converters to map Java types to managed ones.
        /// </summary>
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            s_packages.AddRange(packages);
        }

        // Each mapping reads "java/type:Managed.Type, Assembly".
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            var prefix = javaType + ":";
            return mappings.FirstOrDefault(m => m.StartsWith(prefix, StringComparison.Ordinal))?.Substring(prefix.Length);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public sealed class JavaTypeParametersAttribute : Attribute
    {
        public JavaTypeParametersAttribute(string[] typeParameters)
        {
            TypeParameters = typeParameters;
        }

        public string[] TypeParameters { get; }
    }
}
