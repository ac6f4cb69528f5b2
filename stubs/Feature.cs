// Stand-in for the Java class com.google.android.gms.common.Feature and its managed wrapper: a Java
// object holding a feature's name and version.
using Android.Runtime;

namespace Android.Gms.Common
{
	public class Feature : Java.Lang.Object
	{
		public Feature (nint handle, JniHandleOwnership transfer) : base (handle, transfer) { }

		public Feature (string name, long version) : base (JNIEnv.NewObject ("com/google/android/gms/common/Feature", (name, version)), JniHandleOwnership.TransferLocalRef) { }

		(string Name, long Version) Value => ((string, long)) ((JObj) JNIEnv.Target (Handle)).Value!;
		public string Name => Value.Name;
		public long Version => Value.Version;
	}
}
