/*
 * Provides a reflection-based cast for Java objects and a method that constructs logging types.
 * JniCast reads a public property named Instance from the object's runtime type and returns its
 * value as T. It returns null when the object is null, the property is absent or the value is not
 * a T.
 */
using Java.Lang;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace TraceApp.Droid.Utils
{
    public static class JavaObjectCastExtension
    {
        public static T JniCast<T>(this Java.Lang.Object obj) where T : Java.Lang.Object
        {
            if (obj == null)
                return null;
            var peerRefTypeInfo = obj.GetType().GetProperty("Instance");
            if (peerRefTypeInfo != null)
            {
                object peerRefInstance = peerRefTypeInfo.GetValue(obj, null);
                return peerRefInstance as T;
            }

            return null;
        }
    }

    public class LinkerUtil : System.Attribute
    {
        /// <summary>
        /// Preserve stops the linker from removing this method, which in turn keeps the logging
        /// types it references.
        /// </summary>
        [Xamarin.Forms.Internals.Preserve]
        public static void Test()
        {
            Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance.Log(Microsoft.Extensions.Logging.LogLevel.Critical, "2");
            new Microsoft.Extensions.Logging.Logger<int>(new Microsoft.Extensions.Logging.LoggerFactory());
        }
    }
}
