/*
 * Supplies a SupportedOSPlatformAttribute for this assembly, along with an empty type-registration
 * hook for the Android runtime.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace System.Runtime.Versioning {
	/// <summary>
	/// Because of Conditional("NEVER"), uses of this attribute reach the compiled assembly only
	/// when a NEVER symbol is defined.
	/// </summary>
	[global::System.AttributeUsage (global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Module | global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Event, Inherited = false, AllowMultiple = true)]
	[global::System.Diagnostics.Conditional ("NEVER")]
	sealed class SupportedOSPlatformAttribute : global::System.Attribute {
		public SupportedOSPlatformAttribute (string platformName) {}
	}
}
namespace Java.Interop {
	/// <summary>Java callable wrappers cannot be registered: they are generated in the Java world.</summary>
	internal class __TypeRegistrations {
		public static void RegisterPackages ()
		{
			// Registers no packages, since both the name array and the converter array are empty.
			global::Java.Interop.TypeManager.RegisterPackages (
					new string[] {},
					new Converter <string, Type>[] {});
		}
		
		static Type Lookup (string[] mappings, string javaType)
		{
			// Returns null when the mapping has no entry; otherwise it resolves the mapped name
			// with Type.GetType.
			string t = TypeManager.LookupTypeMapping (mappings, javaType);
			if (t == null)
				return null;
			return Type.GetType (t);
		}
	}
}
