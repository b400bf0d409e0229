// Stand-in for the Java types of Mono.Android (Java.Lang, Java.Util, Java.IO): managed peers bound to handles
// of the in-process table, members TraceApp calls.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public class Object : IJavaObject, IJavaPeerable
    {
        private static readonly JniPeerMembers s_members = new XAPeerMembers("java/lang/Object", typeof(Object));
        private IntPtr _handle;

        public Object()
        {
            SetHandle(JNIEnv.NewRef(this), JniHandleOwnership.TransferLocalRef);
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
            {
                SetHandle(handle, transfer);
            }
        }

        public IntPtr Handle => _handle;

        public JniObjectReference PeerReference => new JniObjectReference(_handle);

        public virtual JniPeerMembers JniPeerMembers => s_members;

        protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;

        protected virtual Type ThresholdType => JniPeerMembers.ManagedPeerType;

        /// <summary>
        /// The ownership argument is ignored: the handle is kept as given and bound to this peer,
        /// whereas Mono.Android turns a transferred local reference into a global one and deletes
        /// the local.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            _handle = value;
            JNIEnv.Bind(value, this);
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        /// <summary>
        /// Only a peer already bound to the handle is found; an unbound handle, or one bound to
        /// another type, gives null here, unlike Mono.Android, which creates a new managed wrapper
        /// for it. The ownership argument is ignored.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return JNIEnv.Lookup(handle) as T;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_handle != IntPtr.Zero)
            {
                JNIEnv.DeleteGlobalRef(_handle);
                _handle = IntPtr.Zero;
            }
        }
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    [Register("java/lang/Integer", DoNotGenerateAcw = true)]
    public sealed class Integer : Object
    {
        private readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public int IntValue()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    [Register("java/util/UUID", DoNotGenerateAcw = true)]
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        /// <summary>
        /// Guid.Parse also takes forms Java rejects, such as braces or no hyphens, and it throws
        /// FormatException where Java's UUID.fromString throws IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name)
        {
            return new UUID(Guid.Parse(name));
        }

        public override string ToString()
        {
            return _value.ToString("D");
        }
    }

    [Register("java/util/Locale", DoNotGenerateAcw = true)]
    public sealed class Locale : Java.Lang.Object
    {
        /// <summary>
        /// The language is kept as given, while Java's Locale converts it to lower case, so
        /// ToString of "EN" gives "EN" here but "en" in Java.
        /// </summary>
        public Locale(string language)
        {
            Language = language;
        }

        public string Language { get; }

        public override string ToString()
        {
            return Language;
        }
    }
}
