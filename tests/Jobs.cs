/*
 * Checks the four jobs against the one static reference table: features read in order with their
 * array reference freed, a Java string refused while the caller keeps its reference, Java calling
 * a managed implementation, and Dispose releasing references so that a second call does no harm.
 */
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Runtime;
using Xunit;

public class Jobs
{
	const string Method = "getOptionalFeatures", Signature = "()[Lcom/google/android/gms/common/Feature;";
	readonly Feature[] features = [new ("auth", 3), new ("maps", 7)];

	IOptionalModuleApi Wrap (string name)
	{
		JNIEnv.DefineClass (name, ["com/google/android/gms/common/api/OptionalModuleApi"],
			(Method + Signature, (Func<nint, nint, nint>) ((env, self) => JNIEnv.NewArray (features))));
		return Java.Lang.Object.GetObject<IOptionalModuleApi> (JNIEnv.NewObject (name), JniHandleOwnership.TransferLocalRef)!;
	}

	[Fact]
	public void ReadsFeaturesInOrderAndDeletesTheArray ()
	{
		// Assert.Equal compares the Feature elements by reference, so this passes only if the same
		// peer objects come back.
		Assert.Equal (features, Wrap ("test/Read").GetOptionalFeatures ());
		Assert.Equal (0, JNIEnv.LiveReferences ("[Ljava/lang/Object;"));
	}

	[Fact]
	public void RefusesAnObjectOfAnotherClass ()
	{
		var text = JNIEnv.NewObject ("java/lang/String", "text");
		// DoNotTransfer leaves the handle with the test, so one String reference must still be
		// live after the throw.
		var e = Assert.Throws<InvalidCastException> (() => Java.Lang.Object.GetObject<IOptionalModuleApi> (text, JniHandleOwnership.DoNotTransfer));
		Assert.Contains ("'java.lang.String'", e.Message);
		Assert.Equal (1, JNIEnv.LiveReferences ("java/lang/String"));
	}

	[Fact]
	public void JavaCallsAManagedImplementation ()
	{
		var managed = new Features (features);
		var array = JNIEnv.CallObjectMethod (managed.Handle, JNIEnv.GetMethodID (JNIEnv.GetObjectClass (managed.Handle), Method, Signature));
		Assert.Equal (features, (Feature[]) JNIEnv.GetArray (array, JniHandleOwnership.TransferLocalRef, typeof (Feature)));
	}

	[Fact]
	public void DisposeReleasesTheReferencesOnce ()
	{
		var module = Wrap ("test/Dispose");
		module.Dispose ();
		Assert.Equal (0, JNIEnv.LiveReferences ("test/Dispose"));
		// A second Dispose must not throw, even though its reference is already gone.
		module.Dispose ();
	}

	class Features (Feature[] features) : Java.Lang.Object, IOptionalModuleApi
	{
		public Feature[] GetOptionalFeatures () => features;
	}
}
