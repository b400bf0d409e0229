using System;

/// <summary>
/// The JNI marshal delegates the binding's handlers create (the generator's file was missing). Each
/// matches the native method it wraps: environment, receiver, then the arguments in order.
/// </summary>
internal delegate int _JniMarshal_PP_I (IntPtr jnienv, IntPtr klass);
internal delegate long _JniMarshal_PP_J (IntPtr jnienv, IntPtr klass);
internal delegate IntPtr _JniMarshal_PP_L (IntPtr jnienv, IntPtr klass);
internal delegate bool _JniMarshal_PPI_Z (IntPtr jnienv, IntPtr klass, int p0);
internal delegate bool _JniMarshal_PPL_Z (IntPtr jnienv, IntPtr klass, IntPtr p0);
