// Does the host's part: a Java class and objects on the stand-in, then the binding's four jobs.
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Runtime;

// Builds Features from arguments such as auth:3, then runs four jobs: calling a Java object
// through IOptionalModuleApi, refusing a Java string as that interface, letting Java call a
// managed implementation, and counting the references left after disposal. An argument without a
// colon throws IndexOutOfRangeException, and a non-numeric version throws FormatException.
var features = args.Select (a => a.Split (':')).Select (f => new Feature (f [0], long.Parse (f [1]))).ToArray ();
string Show (Feature[] list) => string.Join (" ", list.Select (f => $"{f.Name} {f.Version}"));
const string Method = "getOptionalFeatures", Signature = "()[Lcom/google/android/gms/common/Feature;";

// The body gets the env and the object's handle and returns a new local reference to an array of
// the features.
JNIEnv.DefineClass ("example/Module", ["com/google/android/gms/common/api/OptionalModuleApi"],
	(Method + Signature, (Func<nint, nint, nint>) ((env, self) => JNIEnv.NewArray (features))));
var module = Java.Lang.Object.GetObject<IOptionalModuleApi> (JNIEnv.NewObject ("example/Module"), JniHandleOwnership.TransferLocalRef)!;
Console.WriteLine ($"job 1: {Show (module.GetOptionalFeatures ())}");

try {
	Java.Lang.Object.GetObject<IOptionalModuleApi> (JNIEnv.NewObject ("java/lang/String", "text"), JniHandleOwnership.TransferLocalRef);
} catch (InvalidCastException e) {
	Console.WriteLine ($"job 2: {e.Message}");
}

var managed = new Features (features);
var cls = JNIEnv.GetObjectClass (managed.Handle);
var array = JNIEnv.CallObjectMethod (managed.Handle, JNIEnv.GetMethodID (cls, Method, Signature));
// Without this, the class reference named Features would stay live, and job 4 would count one
// more.
JNIEnv.DeleteLocalRef (cls);
Console.WriteLine ($"job 3: {Show ((Feature[]) JNIEnv.GetArray (array, JniHandleOwnership.TransferLocalRef, typeof (Feature)))}");

module.Dispose ();
module.Dispose ();
managed.Dispose ();
Console.WriteLine ($"job 4: {JNIEnv.LiveReferences ("example/Module") + JNIEnv.LiveReferences ("Features")} live references left");

class Features (Feature[] features) : Java.Lang.Object, IOptionalModuleApi
{
	public Feature[] GetOptionalFeatures () => features;
}
