/*
 * Lets managed code call, and implement, a Java interface whose single method returns an array of
 * Feature objects. Managed-to-Java calls go through the invoker, which wraps a Java object handle,
 * looks up the method on that object's class and converts the returned Java array. Java-to-managed
 * calls enter through the handler named in the Register attribute, whose delegate finds the
 * managed object and converts its array back. The constructor must set class_ref before any call;
 * Dispose releases it.
 */
using System;
using Android.Runtime;
using Java.Interop;

#pragma warning disable 1591

namespace Android.Gms.Common.Apis
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.android.gms.common.api']/interface[@name='OptionalModuleApi']"
	[Register ("com/google/android/gms/common/api/OptionalModuleApi", "", "Android.Gms.Common.Apis.IOptionalModuleApiInvoker")]
	public partial interface IOptionalModuleApi : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.google.android.gms.common.api']/interface[@name='OptionalModuleApi']/method[@name='getOptionalFeatures' and count(parameter)=0]"
		[Register ("getOptionalFeatures", "()[Lcom/google/android/gms/common/Feature;", "GetGetOptionalFeaturesHandler:Android.Gms.Common.Apis.IOptionalModuleApiInvoker, Xamarin.GooglePlayServices.Base")]
		global::Android.Gms.Common.Feature[] GetOptionalFeatures ();

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.android.gms.common.api']/interface[@name='OptionalModuleApi']"
	// javadoc: https://developers.google.com/android/reference/com/google/android/gms/common/api/OptionalModuleApi
	[global::Android.Runtime.Register ("com/google/android/gms/common/api/OptionalModuleApi", DoNotGenerateAcw=true)]
	internal partial class IOptionalModuleApiInvoker : global::Java.Lang.Object, IOptionalModuleApi {
		/// <summary>
		/// Peer metadata for the interface type itself; java_class_ref reads its class handle for
		/// the type check in Validate.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/gms/common/api/OptionalModuleApi", typeof (IOptionalModuleApiInvoker));

		static nint java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}
		public override global::Java.Interop.JniPeerMembers JniPeerMembers
		{
			get { return _members; }
		}

		protected override nint ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the runtime class of the wrapped object, which may be a class
		/// implementing the interface; method lookups and ThresholdClass use it.
		/// </summary>
		nint class_ref;

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.google.android.gms.common.api']/interface[@name='OptionalModuleApi']"
		public static new global::Android.Gms.Common.Apis.IOptionalModuleApi? GetObject (nint handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.IOptionalModuleApi> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor, so a handle whose object does not implement the
		/// interface throws InvalidCastException and is never wrapped.
		/// </summary>
		static nint Validate (nint handle)
		{
			if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new global::System.InvalidCastException ($"Unable to convert instance of type '{(global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle))}' to type 'com.google.android.gms.common.api.OptionalModuleApi'.");
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				global::Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
			// Zeroing the field keeps a second Dispose call from deleting the same global
			// reference again.
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IOptionalModuleApiInvoker (nint handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The local class reference only lives for the current JNI frame, so it is promoted to
			// a global one and the local one is freed.
			IntPtr local_ref = JNIEnv.GetObjectClass (this.Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate? cb_getOptionalFeatures;
#pragma warning disable 0169
		static Delegate GetGetOptionalFeaturesHandler ()
		{
			// The static field keeps the delegate alive and means it is created once, on the first
			// registration.
			if (cb_getOptionalFeatures == null)
				cb_getOptionalFeatures = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetOptionalFeatures);
			return cb_getOptionalFeatures;
		}

		static IntPtr n_GetOptionalFeatures (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer: the native caller keeps ownership of the handle.
			global::Android.Gms.Common.Apis.IOptionalModuleApi __this = global::Java.Lang.Object.GetObject<global::Android.Gms.Common.Apis.IOptionalModuleApi> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewArray (__this.GetOptionalFeatures ());
		}
#pragma warning restore 0169

		/// <summary>
		/// Zero means the method ID has not been looked up yet; it is then cached for this
		/// instance.
		/// </summary>
		IntPtr id_getOptionalFeatures;
		public global::Android.Gms.Common.Feature[] GetOptionalFeatures ()
		{
			if (id_getOptionalFeatures == IntPtr.Zero)
				id_getOptionalFeatures = JNIEnv.GetMethodID (class_ref, "getOptionalFeatures", "()[Lcom/google/android/gms/common/Feature;");
			// TransferLocalRef lets the array conversion release the local reference the call
			// returns.
			return (global::Android.Gms.Common.Feature[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (this.Handle, id_getOptionalFeatures), JniHandleOwnership.TransferLocalRef, typeof (global::Android.Gms.Common.Feature));
		}

	}
}

/// <summary>
/// Signature of n_GetOptionalFeatures: JNI environment and this pointer in, object handle out.
/// </summary>
internal delegate nint _JniMarshal_PP_L (nint p0, nint p1);
#pragma warning restore 1591
