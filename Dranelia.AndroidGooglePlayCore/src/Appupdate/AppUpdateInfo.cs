/*
 * Bridges the Java AppUpdateInfo type and managed code in both directions. When managed code calls
 * a Java-created object, the calls go through AppUpdateInfoInvoker, whose overrides dispatch each
 * getter through the shared peer-member table. The table is keyed by JNI name plus signature
 * strings. When Java calls into a managed subclass, the runtime asks for a Get...Handler delegate,
 * and the wrapped n_ method resolves the managed peer from the raw handle and calls the override.
 * The static A packs fourteen arguments into one JNI static call and wraps the returned reference
 * as a managed object.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.App;
using Android.Runtime;
using Java.Interop;

namespace Com.Google.Android.Play.Core.Appupdate
{
	[Register("com/google/android/play/core/appupdate/AppUpdateInfo", DoNotGenerateAcw = true)]
	public abstract class AppUpdateInfo : Java.Lang.Object
	{
		/// <summary>
		/// Binds the Java class name to this managed type. Every constructor, property and method
		/// call below looks up its JNI member here, so each call string must match its Register
		/// signature exactly.
		/// </summary>
		private static readonly JniPeerMembers _members = new XAPeerMembers("com/google/android/play/core/appupdate/AppUpdateInfo", typeof(AppUpdateInfo));

		/// <summary>
		/// Cached marshalling delegates, one per Java method a managed subclass can implement. Each
		/// starts null and is filled by its Get...Handler on first request. The null check has no
		/// lock, so concurrent first requests may each build a delegate, and the last write wins.
		/// </summary>
		private static Delegate cb_availableVersionCode;
		private static Delegate cb_bytesDownloaded;
		private static Delegate cb_clientVersionStalenessDays;
		private static Delegate cb_installStatus;
		private static Delegate cb_isUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_;
		private static Delegate cb_isUpdateTypeAllowed_I;
		private static Delegate cb_packageName;
		private static Delegate cb_totalBytesToDownload;
		private static Delegate cb_updateAvailability;
		private static Delegate cb_updatePriority;

		internal static IntPtr class_ref
		{
			// Returns the Java class reference held by the peer table; ThresholdClass returns the
			// same handle.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override JniPeerMembers JniPeerMembers
		{
			get { return _members; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass
		{
			// The runtime uses this together with ThresholdType to decide whether a call on this
			// object needs a virtual JNI call or a non-virtual call to this class's method.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override Type ThresholdType
		{
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference. The transfer argument decides whether this wrapper
		/// takes over the reference or leaves it with the caller.
		/// </summary>
		protected AppUpdateInfo(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		[Register(".ctor", "()V", "")]
		public unsafe AppUpdateInfo() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base call may already have attached a Java instance. Creating another one here
			// would leave that first object unused, so the constructor returns early.
			if (Handle != IntPtr.Zero)
				return;

			// Creation happens in two phases: StartCreateInstance allocates the Java object for
			// the actual runtime type, and FinishCreateInstance runs the Java constructor.
			// SetHandle must come between them so this object already owns the reference when the
			// constructor runs.
			JniObjectReference instance = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
			SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance("()V", this, null);
		}

		/// <summary>
		/// Abstract Java getters. The third Register argument names the handler used when Java
		/// calls a managed subclass; AppUpdateInfoInvoker covers the other direction.
		/// </summary>
		[Register("availableVersionCode", "()I", "GetAvailableVersionCodeHandler")]
		public abstract int AvailableVersionCode();

		[Register("bytesDownloaded", "()J", "GetBytesDownloadedHandler")]
		public abstract long BytesDownloaded();

		/// <summary>
		/// Returns a boxed Java Integer, so unlike the int getters the result can be null.
		/// </summary>
		[Register("clientVersionStalenessDays", "()Ljava/lang/Integer;", "GetClientVersionStalenessDaysHandler")]
		public abstract Java.Lang.Integer ClientVersionStalenessDays();

		[Register("installStatus", "()I", "GetInstallStatusHandler")]
		public abstract int InstallStatus();

		[Register("packageName", "()Ljava/lang/String;", "GetPackageNameHandler")]
		public abstract string PackageName();

		[Register("totalBytesToDownload", "()J", "GetTotalBytesToDownloadHandler")]
		public abstract long TotalBytesToDownload();

		[Register("updateAvailability", "()I", "GetUpdateAvailabilityHandler")]
		public abstract int UpdateAvailability();

		[Register("updatePriority", "()I", "GetUpdatePriorityHandler")]
		public abstract int UpdatePriority();

		/// <summary>
		/// Static wrapper over a fourteen-parameter Java method. The argument order in the body
		/// (String, three ints, Integer, int, four longs, four PendingIntents) must follow this
		/// signature slot by slot.
		/// </summary>
		[Register("a", "(Ljava/lang/String;IIILjava/lang/Integer;IJJJJLandroid/app/PendingIntent;Landroid/app/PendingIntent;Landroid/app/PendingIntent;Landroid/app/PendingIntent;)Lcom/google/android/play/core/appupdate/AppUpdateInfo;", "")]
		public static unsafe AppUpdateInfo A(string p0, int p1, int p2, int p3, Java.Lang.Integer p4, int p5, long p6, long p7, long p8, long p9, PendingIntent p10, PendingIntent p11, PendingIntent p12, PendingIntent p13)
		{
			// Creates a new JNI local reference for the string. The finally block frees it whether
			// the Java call returns or throws.
			IntPtr nativePackageName = JNIEnv.NewString(p0);
			try
			{
				// Stack buffer with 14 slots, one per signature parameter. After thirteen
				// post-increments index is 13, the last slot, so the final store does not
				// increment.
				JniArgumentValue* args = stackalloc JniArgumentValue[14];
				int index = 0;
				args[index++] = new JniArgumentValue(nativePackageName);
				args[index++] = new JniArgumentValue(p1);
				args[index++] = new JniArgumentValue(p2);
				args[index++] = new JniArgumentValue(p3);
				// A null wrapper passes IntPtr.Zero, which Java receives as null.
				args[index++] = new JniArgumentValue(p4?.Handle ?? IntPtr.Zero);
				args[index++] = new JniArgumentValue(p5);
				args[index++] = new JniArgumentValue(p6);
				args[index++] = new JniArgumentValue(p7);
				args[index++] = new JniArgumentValue(p8);
				args[index++] = new JniArgumentValue(p9);
				args[index++] = new JniArgumentValue(p10?.Handle ?? IntPtr.Zero);
				args[index++] = new JniArgumentValue(p11?.Handle ?? IntPtr.Zero);
				args[index++] = new JniArgumentValue(p12?.Handle ?? IntPtr.Zero);
				args[index] = new JniArgumentValue(p13?.Handle ?? IntPtr.Zero);

				JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("a.(Ljava/lang/String;IIILjava/lang/Integer;IJJJJLandroid/app/PendingIntent;Landroid/app/PendingIntent;Landroid/app/PendingIntent;Landroid/app/PendingIntent;)Lcom/google/android/play/core/appupdate/AppUpdateInfo;", args);
				// TransferLocalRef hands the returned local reference to the wrapper, which then
				// releases it. A zero handle yields null.
				return Java.Lang.Object.GetObject<AppUpdateInfo>(result.Handle, JniHandleOwnership.TransferLocalRef);
			}
			finally
			{
				JNIEnv.DeleteLocalRef(nativePackageName);
				// Keeps the argument wrappers reachable until the Java call has finished, so
				// finalization cannot release Java objects whose handles were already copied into
				// args.
				GC.KeepAlive(p4);
				GC.KeepAlive(p10);
				GC.KeepAlive(p11);
				GC.KeepAlive(p12);
				GC.KeepAlive(p13);
			}
		}

		/// <summary>
		/// Returns the cached delegate, building it on first use. JNINativeWrapper.CreateDelegate
		/// wraps the n_ method so that managed exceptions are passed back to Java instead of
		/// unwinding across the JNI boundary.
		/// </summary>
		private static Delegate GetAvailableVersionCodeHandler()
		{
			if (cb_availableVersionCode == null)
				cb_availableVersionCode = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_I(n_AvailableVersionCode));
			return cb_availableVersionCode;
		}

		/// <summary>
		/// Java entry point. DoNotTransfer is used because native__this stays owned by the caller;
		/// the method then dispatches to the managed override.
		/// </summary>
		private static int n_AvailableVersionCode(IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).AvailableVersionCode();
		}

		private static Delegate GetBytesDownloadedHandler()
		{
			if (cb_bytesDownloaded == null)
				cb_bytesDownloaded = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_J(n_BytesDownloaded));
			return cb_bytesDownloaded;
		}

		private static long n_BytesDownloaded(IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).BytesDownloaded();
		}

		private static Delegate GetClientVersionStalenessDaysHandler()
		{
			if (cb_clientVersionStalenessDays == null)
				cb_clientVersionStalenessDays = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_L(n_ClientVersionStalenessDays));
			return cb_clientVersionStalenessDays;
		}

		/// <summary>
		/// Object-returning callbacks must hand Java a JNI handle rather than a managed object.
		/// </summary>
		private static IntPtr n_ClientVersionStalenessDays(IntPtr jnienv, IntPtr native__this)
		{
			AppUpdateInfo self = Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle makes a new local reference for Java to receive as the return
			// value; a null result becomes a zero handle.
			return JNIEnv.ToLocalJniHandle(self.ClientVersionStalenessDays());
		}

		private static Delegate GetInstallStatusHandler()
		{
			if (cb_installStatus == null)
				cb_installStatus = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_I(n_InstallStatus));
			return cb_installStatus;
		}

		private static int n_InstallStatus(IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).InstallStatus();
		}

		private static Delegate GetIsUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_Handler()
		{
			if (cb_isUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_ == null)
				cb_isUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPL_Z(n_IsUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_));
			return cb_isUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_;
		}

		private static bool n_IsUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			AppUpdateInfo self = Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the incoming options reference without taking ownership, because Java still
			// owns it after the call returns.
			AppUpdateOptions options = Java.Lang.Object.GetObject<AppUpdateOptions>(native_p0, JniHandleOwnership.DoNotTransfer);
			return self.IsUpdateTypeAllowed(options);
		}

		/// <summary>
		/// Virtual with a body, unlike the getters. InvokeVirtualBooleanMethod compares against the
		/// Threshold members to choose a virtual or non-virtual call, so an override that calls
		/// base reaches Java's method instead of itself.
		/// </summary>
		[Register("isUpdateTypeAllowed", "(Lcom/google/android/play/core/appupdate/AppUpdateOptions;)Z", "GetIsUpdateTypeAllowed_Lcom_google_android_play_core_appupdate_AppUpdateOptions_Handler")]
		public virtual unsafe bool IsUpdateTypeAllowed(AppUpdateOptions p0)
		{
			try
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(p0?.Handle ?? IntPtr.Zero);
				return _members.InstanceMethods.InvokeVirtualBooleanMethod("isUpdateTypeAllowed.(Lcom/google/android/play/core/appupdate/AppUpdateOptions;)Z", this, args);
			}
			finally
			{
				// Keeps p0 alive until Java has used its handle.
				GC.KeepAlive(p0);
			}
		}

		private static Delegate GetIsUpdateTypeAllowed_IHandler()
		{
			if (cb_isUpdateTypeAllowed_I == null)
				cb_isUpdateTypeAllowed_I = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPI_Z(n_IsUpdateTypeAllowed_I));
			return cb_isUpdateTypeAllowed_I;
		}

		private static bool n_IsUpdateTypeAllowed_I(IntPtr jnienv, IntPtr native__this, int p0)
		{
			return Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).IsUpdateTypeAllowed(p0);
		}

		/// <summary>
		/// The int overload passes no reference argument, so it needs no try/finally.
		/// </summary>
		[Register("isUpdateTypeAllowed", "(I)Z", "GetIsUpdateTypeAllowed_IHandler")]
		public virtual unsafe bool IsUpdateTypeAllowed(int p0)
		{
			JniArgumentValue* args = stackalloc JniArgumentValue[1];
			args[0] = new JniArgumentValue(p0);
			return _members.InstanceMethods.InvokeVirtualBooleanMethod("isUpdateTypeAllowed.(I)Z", this, args);
		}

		private static Delegate GetPackageNameHandler()
		{
			if (cb_packageName == null)
				cb_packageName = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_L(n_PackageName));
			return cb_packageName;
		}

		private static IntPtr n_PackageName(IntPtr jnienv, IntPtr native__this)
		{
			AppUpdateInfo self = Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString returns a fresh local reference to a Java copy of the managed string,
			// which Java takes as the return value.
			return JNIEnv.NewString(self.PackageName());
		}

		private static Delegate GetTotalBytesToDownloadHandler()
		{
			if (cb_totalBytesToDownload == null)
				cb_totalBytesToDownload = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_J(n_TotalBytesToDownload));
			return cb_totalBytesToDownload;
		}

		private static long n_TotalBytesToDownload(IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).TotalBytesToDownload();
		}

		private static Delegate GetUpdateAvailabilityHandler()
		{
			if (cb_updateAvailability == null)
				cb_updateAvailability = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_I(n_UpdateAvailability));
			return cb_updateAvailability;
		}

		private static int n_UpdateAvailability(IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).UpdateAvailability();
		}

		private static Delegate GetUpdatePriorityHandler()
		{
			if (cb_updatePriority == null)
				cb_updatePriority = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_I(n_UpdatePriority));
			return cb_updatePriority;
		}

		private static int n_UpdatePriority(IntPtr jnienv, IntPtr native__this)
		{
			return Java.Lang.Object.GetObject<AppUpdateInfo>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).UpdatePriority();
		}
	}

	/// <summary>
	/// Concrete type the runtime creates when a Java AppUpdateInfo reaches managed code, since the
	/// abstract base cannot be instantiated. Each override forwards its call to Java.
	/// </summary>
	[Register("com/google/android/play/core/appupdate/AppUpdateInfo", DoNotGenerateAcw = true)]
	internal class AppUpdateInfoInvoker : AppUpdateInfo
	{
		/// <summary>
		/// Separate table whose managed type is the invoker, so ThresholdType below reports
		/// AppUpdateInfoInvoker.
		/// </summary>
		private static readonly JniPeerMembers _members = new XAPeerMembers("com/google/android/play/core/appupdate/AppUpdateInfo", typeof(AppUpdateInfoInvoker));

		public AppUpdateInfoInvoker(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override JniPeerMembers JniPeerMembers
		{
			get { return _members; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override Type ThresholdType
		{
			get { return _members.ManagedPeerType; }
		}

		[Register("availableVersionCode", "()I", "GetAvailableVersionCodeHandler")]
		public override unsafe int AvailableVersionCode()
		{
			// InvokeAbstract...Method always makes a virtual call, because there is no base Java
			// body to call non-virtually.
			return _members.InstanceMethods.InvokeAbstractInt32Method("availableVersionCode.()I", this, null);
		}

		[Register("bytesDownloaded", "()J", "GetBytesDownloadedHandler")]
		public override unsafe long BytesDownloaded()
		{
			return _members.InstanceMethods.InvokeAbstractInt64Method("bytesDownloaded.()J", this, null);
		}

		[Register("clientVersionStalenessDays", "()Ljava/lang/Integer;", "GetClientVersionStalenessDaysHandler")]
		public override unsafe Java.Lang.Integer ClientVersionStalenessDays()
		{
			JniObjectReference result = _members.InstanceMethods.InvokeAbstractObjectMethod("clientVersionStalenessDays.()Ljava/lang/Integer;", this, null);
			// Takes ownership of the returned local reference; a null Java Integer gives null.
			return Java.Lang.Object.GetObject<Java.Lang.Integer>(result.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register("installStatus", "()I", "GetInstallStatusHandler")]
		public override unsafe int InstallStatus()
		{
			return _members.InstanceMethods.InvokeAbstractInt32Method("installStatus.()I", this, null);
		}

		[Register("packageName", "()Ljava/lang/String;", "GetPackageNameHandler")]
		public override unsafe string PackageName()
		{
			JniObjectReference result = _members.InstanceMethods.InvokeAbstractObjectMethod("packageName.()Ljava/lang/String;", this, null);
			// GetString copies the Java string into a managed string and, with TransferLocalRef,
			// releases the local reference.
			return JNIEnv.GetString(result.Handle, JniHandleOwnership.TransferLocalRef);
		}

		[Register("totalBytesToDownload", "()J", "GetTotalBytesToDownloadHandler")]
		public override unsafe long TotalBytesToDownload()
		{
			return _members.InstanceMethods.InvokeAbstractInt64Method("totalBytesToDownload.()J", this, null);
		}

		[Register("updateAvailability", "()I", "GetUpdateAvailabilityHandler")]
		public override unsafe int UpdateAvailability()
		{
			return _members.InstanceMethods.InvokeAbstractInt32Method("updateAvailability.()I", this, null);
		}

		[Register("updatePriority", "()I", "GetUpdatePriorityHandler")]
		public override unsafe int UpdatePriority()
		{
			return _members.InstanceMethods.InvokeAbstractInt32Method("updatePriority.()I", this, null);
		}
	}
}
