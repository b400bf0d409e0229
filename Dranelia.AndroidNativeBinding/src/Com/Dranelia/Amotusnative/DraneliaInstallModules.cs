/*
 * Binds the abstract Java class DraneliaInstallModules so .NET code can call it and subclass it.
 * That class exposes calls for installed and requested languages and receives split-install
 * session state. Calls from .NET go out as JNI invocations through the shared _members table.
 * Calls from Java into overridden members come back through static n_ methods, which the runtime
 * finds from the handler names in each Register attribute and reaches through delegates cached in
 * the cb_ fields. Each n_ method wraps the incoming handles without taking ownership and then
 * calls the virtual member, so a managed override runs. Java instances with no managed subclass
 * are wrapped by DraneliaInstallModulesInvoker, which supplies the one abstract member.
 */
using System;
using System.Runtime.CompilerServices;


using Android.Runtime;
using Java.Interop;

namespace Com.Dranelia.Amotusnative {

	/// <java-name>
	/// com/dranelia/amotusnative/DraneliaInstallModules
	/// </java-name>
	[global::Android.Runtime.Register ("com/dranelia/amotusnative/DraneliaInstallModules", DoNotGenerateAcw=true)]
	public abstract class DraneliaInstallModules : global::Java.Lang.Object, global::Com.Dranelia.Amotusnative.IDraneliaInstallProgressCallback
	{
		/// <summary>
		/// Creates the delegate for n_GetInstalledLanguages on the first request and reuses it
		/// afterwards, so each Java method is bound to one delegate held in a static field.
		/// </summary>
		static Delegate GetGetInstalledLanguagesHandler ()
		{
			if (cb_GetInstalledLanguages == null)
				cb_GetInstalledLanguages = JNINativeWrapper.CreateDelegate (new _JniMarshal_PP_L (n_GetInstalledLanguages));
			return cb_GetInstalledLanguages;
		}

		/// <summary>
		/// Java-to-.NET entry for the installed-languages getter. The list from the managed
		/// property is turned into a Java list, and its local reference is handed back to the Java
		/// caller.
		/// </summary>
		static IntPtr n_GetInstalledLanguages (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Dranelia.Amotusnative.DraneliaInstallModules> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JavaList<string>.ToLocalJniHandle (__this.InstalledLanguages);
		}

		public virtual unsafe global::System.Collections.Generic.IList<string> InstalledLanguages
		{
			[global::Android.Runtime.Register ("GetInstalledLanguages", "()Ljava/util/List;", "GetGetInstalledLanguagesHandler")]
			get {
				// The JavaList wrapper takes ownership of the local reference returned by the Java
				// call.
				return global::Android.Runtime.JavaList<string>.FromJniHandle(_members.InstanceMethods.InvokeVirtualObjectMethod("GetInstalledLanguages.()Ljava/util/List;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <java-name>
		/// convertSetToList
		/// </java-name>
		[global::Android.Runtime.Register ("ConvertSetToList", "(Ljava/util/Set;)Ljava/util/List;", "")]
		[global::Java.Interop.JavaTypeParameters(new string[]{"T"})] 
		public static unsafe global::System.Collections.IList ConvertSetToList(global::System.Collections.ICollection @set)
		{
			// Turns the managed collection into a Java Set held by a local reference. The finally
			// block deletes it whether or not the call throws, so repeated calls do not exhaust
			// the JNI local reference table.
			IntPtr local_set = global::Android.Runtime.JavaSet.ToLocalJniHandle( @set);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue(local_set);
				// This is a static call, so no instance is needed; the wrapper built on the next
				// line takes over the local reference of the returned List.
				global::Java.Interop.JniObjectReference __result = _members.StaticMethods.InvokeObjectMethod("ConvertSetToList.(Ljava/util/Set;)Ljava/util/List;", __args);
				return global::Android.Runtime.JavaList.FromJniHandle(__result.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef(local_set);
				// Keeps the argument reachable until the JNI call has returned.
				GC.KeepAlive( @set );
			}
		}

		static Delegate GetRequestAdditionalLanguages_Ljava_util_List_Handler ()
		{
			if (cb_RequestAdditionalLanguages_Ljava_util_List_ == null)
				cb_RequestAdditionalLanguages_Ljava_util_List_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_RequestAdditionalLanguages_Ljava_util_List_));
			return cb_RequestAdditionalLanguages_Ljava_util_List_;
		}

		/// <summary>
		/// Java-to-.NET entry. The incoming list is wrapped without taking ownership, because the
		/// reference belongs to the Java caller, and is then passed to the managed method, which
		/// may be overridden.
		/// </summary>
		static void n_RequestAdditionalLanguages_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_languages)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Dranelia.Amotusnative.DraneliaInstallModules> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var languages = global::Android.Runtime.JavaList<string>.FromJniHandle (native_languages, JniHandleOwnership.DoNotTransfer);
			__this.RequestAdditionalLanguages (languages);
		}

		/// <java-name>
		/// requestAdditionalLanguages
		/// </java-name>
		[global::Android.Runtime.Register ("RequestAdditionalLanguages", "(Ljava/util/List;)V", "GetRequestAdditionalLanguages_Ljava_util_List_Handler")]
		public virtual unsafe void RequestAdditionalLanguages(global::System.Collections.Generic.IList<string> languages)
		{
			// Follows the same pattern as ConvertSetToList: a temporary Java List held by a local
			// reference, deleted in finally even if the call throws.
			IntPtr local_languages = global::Android.Runtime.JavaList<string>.ToLocalJniHandle( languages);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue(local_languages);
				_members.InstanceMethods.InvokeVirtualVoidMethod("RequestAdditionalLanguages.(Ljava/util/List;)V", this, __args);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef(local_languages);
				GC.KeepAlive( languages );
			}
		}

		static Delegate GetOnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Handler ()
		{
			if (cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ == null)
				cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPL_V (n_OnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_));
			return cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_;
		}

		/// <summary>
		/// Java-to-.NET entry for onStateUpdate. The session state is wrapped without taking
		/// ownership before the call is dispatched to the managed implementation.
		/// </summary>
		static void n_OnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Dranelia.Amotusnative.DraneliaInstallModules> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var p0 = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnStateUpdate (p0);
		}

		/// <summary>
		/// Abstract, so every managed subclass must implement it. Java objects with no managed
		/// subclass are wrapped by DraneliaInstallModulesInvoker instead.
		/// </summary>
		[global::Android.Runtime.Register("onStateUpdate", "(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;)V", "GetOnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Handler")] 
		public abstract void OnStateUpdate(global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState p0);

		static Delegate GetStartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_IHandler ()
		{
			if (cb_StartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_I == null)
				cb_StartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_I = JNINativeWrapper.CreateDelegate (new _JniMarshal_PPLLI_Z (n_StartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_I));
			return cb_StartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_I;
		}

		/// <summary>
		/// Unpacks the state, the activity and the int request code from JNI, and returns the
		/// managed result as the Java boolean.
		/// </summary>
		static bool n_StartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_I (IntPtr jnienv, IntPtr native__this, IntPtr native_state, IntPtr native_activity, int request_code)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Dranelia.Amotusnative.DraneliaInstallModules> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var state = global::Java.Lang.Object.GetObject<global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState> (native_state, JniHandleOwnership.DoNotTransfer);
			var activity = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_activity, JniHandleOwnership.DoNotTransfer);
			return __this.StartConfirmationDialogForResult (state, activity, request_code);
		}

		[global::Android.Runtime.Register ("StartConfirmationDialogForResult", "(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;Landroid/app/Activity;I)Z", "GetStartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_IHandler")]
		public virtual unsafe bool StartConfirmationDialogForResult(global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState state, global::Android.App.Activity activity, int request_code)
		{
			// Arguments are passed as JNI values in declaration order: state, activity, then
			// request_code. The finally keeps both wrapper objects alive until the call returns,
			// so their Java references are not released mid-call.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue(state);
				__args [1] = new JniArgumentValue(activity);
				__args [2] = new JniArgumentValue(request_code);
				return _members.InstanceMethods.InvokeVirtualBooleanMethod("StartConfirmationDialogForResult.(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;Landroid/app/Activity;I)Z", this, __args);
			} finally {
				GC.KeepAlive( state );
				GC.KeepAlive( activity );
			}
		}


		[global::Android.Runtime.Register(".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe DraneliaInstallModules (global::Android.Content.Context context) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips Java construction when a peer is already attached, so only one Java object
			// backs this wrapper.
			if (Handle != IntPtr.Zero)
				return;

			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (context);
				// The Context goes to both StartCreateInstance and FinishCreateInstance with the
				// same signature string. The Java constructor that takes it runs in
				// FinishCreateInstance, after SetHandle has bound the new object.
				JniObjectReference __result = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;)V", (this.GetType ()), __args);
				SetHandle (__result.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;)V", this, __args);
			} finally {
				// Keeps the context alive until the Java constructor has received it.
				GC.KeepAlive (context);
			}
		}

		/// <summary>
		/// Wraps a Java object that already exists; the invoker subclass also uses this path.
		/// </summary>
		protected DraneliaInstallModules (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// One cached delegate per Java-overridable method, filled lazily by the Get...Handler
		/// methods above.
		/// </summary>
		static Delegate cb_GetInstalledLanguages;
		static Delegate cb_RequestAdditionalLanguages_Ljava_util_List_;
		static Delegate cb_StartConfirmationDialogForResult_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Landroid_app_Activity_I;
		static Delegate cb_onStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_;

		/// <summary>
		/// Keyed to this class's Java name and managed type. Every outgoing call above resolves its
		/// method through this table, using the name-and-signature string it passes.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/dranelia/amotusnative/DraneliaInstallModules", typeof (DraneliaInstallModules));

		internal static IntPtr class_ref {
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
			// ThresholdClass and ThresholdType report this binding's Java class and managed type
			// to the Java.Lang.Object base.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}
	}

	/// <java-name>
	/// com/dranelia/amotusnative/DraneliaInstallModules
	/// </java-name>
	[global::Android.Runtime.Register ("com/dranelia/amotusnative/DraneliaInstallModules", DoNotGenerateAcw=true)]
	internal class DraneliaInstallModulesInvoker : global::Com.Dranelia.Amotusnative.DraneliaInstallModules
	{
		/// <summary>
		/// This is the only constructor and it takes an existing Java reference, so the invoker
		/// never creates Java objects; it only wraps ones made on the Java side.
		/// </summary>
		public DraneliaInstallModulesInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) { }

		/// <summary>
		/// A separate table keyed to the invoker type, so ThresholdType below reports
		/// DraneliaInstallModulesInvoker rather than the abstract base.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/dranelia/amotusnative/DraneliaInstallModules", typeof (DraneliaInstallModulesInvoker));

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		[global::Android.Runtime.Register("onStateUpdate", "(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;)V", "GetOnStateUpdate_Lcom_google_android_play_core_splitinstall_SplitInstallSessionState_Handler")]
		public override unsafe void OnStateUpdate (global::Com.Google.Android.Play.Core.Splitinstall.SplitInstallSessionState p0)
		{
			// InvokeAbstractVoidMethod calls the Java object's own implementation of the abstract
			// method, and the finally keeps p0 alive until the call has returned.
			const string __id = "onStateUpdate.(Lcom/google/android/play/core/splitinstall/SplitInstallSessionState;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
				GC.KeepAlive (p0);
			}
		}

	}
}
