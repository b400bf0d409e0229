/*
 * Exposes the Java BuildConfig class of the com.dranelia.amotusnative library to .NET, with its
 * build values copied in as C# constants so that reading them never calls into Java. The rest
 * binds the class itself: it creates a Java instance through JNI with the no-argument constructor,
 * and one static member table serves every lookup.
 */
using System;
using System.Runtime.CompilerServices;


using Android.Runtime;
using Java.Interop;

namespace Com.Dranelia.Amotusnative {


	/// <java-name>
	/// com/dranelia/amotusnative/BuildConfig
	/// </java-name>
	[global::Android.Runtime.Register ("com/dranelia/amotusnative/BuildConfig", DoNotGenerateAcw = true)]
	public sealed class BuildConfig : global::Java.Lang.Object {

		/// <java-name>
		/// VERSION_NAME
		/// </java-name>
		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = (string) "1.0";
		/// <java-name>
		/// VERSION_CODE
		/// </java-name>
		[global::Android.Runtime.Register ("VERSION_CODE")]
		public const int VersionCode = (int) 1;
		/// <java-name>
		/// LIBRARY_PACKAGE_NAME
		/// </java-name>
		[global::Android.Runtime.Register ("LIBRARY_PACKAGE_NAME")]
		public const string LibraryPackageName = (string) "com.dranelia.amotusnative";

		/// <java-name>
		/// APPLICATION_ID
		/// </java-name>
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		[global::System.Obsolete ("deprecated")]
		public const string ApplicationId = (string) "com.dranelia.amotusnative";

		/// <java-name>
		/// BUILD_TYPE
		/// </java-name>
		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = (string) "release";

		/// <java-name>
		/// FLAVOR
		/// </java-name>
		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = (string) "";
		/// <java-name>
		/// DEBUG
		/// </java-name>
		[global::Android.Runtime.Register ("DEBUG")]
		public const bool Debug = (bool) false;

		/// <summary>
		/// Single lookup table for the Java class named here. class_ref, the constructor and the
		/// overrides below all read it, so the string must match the Java class name exactly.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/dranelia/amotusnative/BuildConfig", typeof (BuildConfig));

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a Java peer is already attached when this runs, return without creating a second
			// Java object.
			if (Handle != IntPtr.Zero)
				return;

			// These three steps must run in this order. SetHandle takes ownership of the local
			// reference returned here, and FinishCreateInstance then runs the Java "()V"
			// constructor on the object that is now bound.
			JniObjectReference __result = _members.InstanceMethods.StartCreateInstance ("()V", (this.GetType ()), null);
			SetHandle (__result.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer states whether this wrapper takes over the given
		/// reference.
		/// </summary>
		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
