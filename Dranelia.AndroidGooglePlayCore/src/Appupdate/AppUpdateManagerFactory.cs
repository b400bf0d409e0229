/*
 * Wraps the Java AppUpdateManagerFactory so managed code can obtain an update manager for a
 * Context. Create passes the context handle to the Java static method and wraps the returned
 * reference as IAppUpdateManager. The remaining members are binding plumbing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Content;
using Android.Runtime;
using Java.Interop;

namespace Com.Google.Android.Play.Core.Appupdate
{
	[Register("com/google/android/play/core/appupdate/AppUpdateManagerFactory", DoNotGenerateAcw = true)]
	public class AppUpdateManagerFactory : Java.Lang.Object
	{
		/// <summary>
		/// Binds the Java class name to this type; Create's call string is looked up through it.
		/// </summary>
		private static readonly JniPeerMembers _members = new XAPeerMembers("com/google/android/play/core/appupdate/AppUpdateManagerFactory", typeof(AppUpdateManagerFactory));

		internal static IntPtr class_ref
		{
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
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected override Type ThresholdType
		{
			get { return _members.ManagedPeerType; }
		}

		protected AppUpdateManagerFactory(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		[Register(".ctor", "()V", "")]
		public unsafe AppUpdateManagerFactory() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If the base call already attached a Java instance, the constructor does not create a
			// second one.
			if (Handle != IntPtr.Zero)
				return;

			JniObjectReference instance = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
			SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance("()V", this, null);
		}

		[Register("create", "(Landroid/content/Context;)Lcom/google/android/play/core/appupdate/AppUpdateManager;", "")]
		public static unsafe IAppUpdateManager Create(Context p0)
		{
			try
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				// A null context passes IntPtr.Zero, which reaches Java as null.
				args[0] = new JniArgumentValue(p0?.Handle ?? IntPtr.Zero);
				JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("create.(Landroid/content/Context;)Lcom/google/android/play/core/appupdate/AppUpdateManager;", args);
				// The caller receives the interface type, and TransferLocalRef gives the returned
				// local reference to that wrapper.
				return Java.Lang.Object.GetObject<IAppUpdateManager>(result.Handle, JniHandleOwnership.TransferLocalRef);
			}
			finally
			{
				// Keeps the context wrapper reachable until the Java call has used its handle.
				GC.KeepAlive(p0);
			}
		}
	}
}
