/*
 * Binds the Java interface DraneliaInstallProgressCallback, which receives split-install session
 * state updates, to a .NET interface. A Java object implementing it that reaches .NET without a
 * managed peer is wrapped by IDraneliaInstallProgressCallbackInvoker. That invoker's constructor
 * checks the instance and stores a global reference to its runtime class, and its OnStateUpdate
 * calls the Java method on that class. Java calls into managed implementations arrive through the
 * invoker's static n_ method, which is named in the interface's Register attribute.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Dranelia.Amotusnative {

	/// <summary>
	/// The third argument names the invoker type used to wrap Java objects of this interface.
	/// </summary>
	[global::Android.Runtime.Register ("com/dranelia/amotusnative/DraneliaInstallProgressCallback", "", "Com.Dranelia.Amotusnative.IDraneliaInstallProgressCallbackInvoker")]
	public interface IDraneliaInstallProgressCallback : IJavaObject, global::Java.Interop.IJavaPeerable {

		/// <summary>
		/// The handler string names the invoker type and the Dranelia.AndroidNativeBinding
		/// assembly. Renaming either one breaks handler lookup at run time.
		/// </summary>
		[global::Android.Runtime.Register ("onStateUpdate", "(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;)V", "GetOnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Handler:Com.Dranelia.Amotusnative.IDraneliaInstallProgressCallbackInvoker, Dranelia.AndroidNativeBinding")]
		void OnStateUpdate (global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState p0);

	}

	[global::Android.Runtime.Register ("com/dranelia/amotusnative/DraneliaInstallProgressCallback", DoNotGenerateAcw=true)]
	internal class IDraneliaInstallProgressCallbackInvoker : global::Java.Lang.Object, IDraneliaInstallProgressCallback {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/dranelia/amotusnative/DraneliaInstallProgressCallback", typeof (IDraneliaInstallProgressCallbackInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a handle as the interface; transfer decides whether the wrapper takes the
		/// reference over.
		/// </summary>
		public static IDraneliaInstallProgressCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IDraneliaInstallProgressCallback> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the base constructor argument, so a handle of the wrong Java type throws
		/// InvalidCastException before any wrapper state is set.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.dranelia.amotusnative.DraneliaInstallProgressCallback"));
			return handle;
		}

		/// <summary>
		/// Releases the global class reference and zeroes the field so that a second Dispose does
		/// not delete it again, then runs the base disposal.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IDraneliaInstallProgressCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// Takes the object's runtime class, not the interface, and keeps it as a global
			// reference because local references end with the current JNI frame. The local
			// reference is freed at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Per-instance global class reference, used for method lookup and as ThresholdClass; it is
		/// zero after Dispose.
		/// </summary>
		IntPtr class_ref;

		static Delegate cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_;

		static Delegate GetOnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Handler ()
		{
			if (cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ == null)
				cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_OnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_));
			return cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_;
		}

		/// <summary>
		/// Java-to-.NET entry. The target is resolved as the interface, so any managed
		/// implementation receives the call.
		/// </summary>
		static void n_OnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<IDraneliaInstallProgressCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnStateUpdate (p0);
		}

		public unsafe void OnStateUpdate (global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState p0)
		{
			// The method ID is looked up on the object's class once per invoker instance and
			// cached in the field below.
			if (id_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ == IntPtr.Zero)
				id_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ = JNIEnv.GetMethodID (class_ref, "onStateUpdate", "(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// CallVoidMethod dispatches virtually, so the Java object's own implementation runs.
			JNIEnv.CallVoidMethod (Handle, id_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_, __args);
		}
		IntPtr id_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_;
	}
}
