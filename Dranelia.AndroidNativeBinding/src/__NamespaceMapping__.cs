/*
 * Delegate shapes for the JNI callbacks bound by the n_ methods in this binding.
 */
using System;

internal delegate bool _JniMarshal_PPLLI_Z (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, int p2);
internal delegate void _JniMarshal_PPL_V (IntPtr jnienv, IntPtr klass, IntPtr p0);
internal delegate IntPtr _JniMarshal_PP_L (IntPtr jnienv, IntPtr klass);
