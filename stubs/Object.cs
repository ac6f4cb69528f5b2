// Stand-in for the Android runtime's Java.Lang.Object: a managed peer holding a global reference to
// its Java object, and the table that maps Java objects to the peers already made for them.
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	public class Object : IJavaObject, IJavaPeerable, IDisposable
	{
		static readonly Dictionary<object, Object> peers = new (ReferenceEqualityComparer.Instance);

		public nint Handle { get; private set; }

		public Object (nint handle, JniHandleOwnership transfer)
		{
			Handle = transfer == JniHandleOwnership.TransferGlobalRef ? handle : JNIEnv.NewGlobalRef (handle);
			if (transfer == JniHandleOwnership.TransferLocalRef)
				JNIEnv.DeleteLocalRef (handle);
			peers [JNIEnv.Target (Handle)] = this;
		}

		protected Object ()
		{
			var name = GetType ().FullName!.Replace ('.', '/');
			var bound = GetType ().GetInterfaces ().Where (i => i.IsDefined (typeof (RegisterAttribute)));
			JNIEnv.DefineClass (name, bound.Select (i => i.GetCustomAttribute<RegisterAttribute> ()!.Name).ToArray (),
				bound.SelectMany (i => i.GetMethods ().Select (m => Bind (i, m.GetCustomAttribute<RegisterAttribute> ()!))).ToArray ());
			Handle = JNIEnv.NewRef (new JObj (JNIEnv.Class (name), null), true);
			peers [JNIEnv.Target (Handle)] = this;
		}

		// The connector reads "Handler:Type, Assembly"; the type is looked up beside the interface.
		static (string, Delegate) Bind (Type bound, RegisterAttribute method)
		{
			var parts = method.Connector!.Split (':', ',');
			var handler = bound.Assembly.GetType (parts [1])!.GetMethod (parts [0], BindingFlags.Static | BindingFlags.NonPublic)!;
			return (method.Name + method.Signature, (Delegate) handler.Invoke (null, null)!);
		}

		public virtual JniPeerMembers? JniPeerMembers => null;
		protected virtual nint ThresholdClass => 0;
		protected virtual Type ThresholdType => GetType ();

		public void Dispose () => Dispose (true);

		protected virtual void Dispose (bool disposing)
		{
			if (Handle == 0)
				return;
			peers.Remove (JNIEnv.Target (Handle));
			JNIEnv.DeleteGlobalRef (Handle);
			Handle = 0;
		}

		public static T? GetObject<T> (nint jnienv, nint handle, JniHandleOwnership transfer) where T : class => GetObject<T> (handle, transfer);

		public static T? GetObject<T> (nint handle, JniHandleOwnership transfer) where T : class => (T?) GetObject (handle, transfer, typeof (T));

		internal static object GetObject (nint handle, JniHandleOwnership transfer, Type type)
		{
			if (peers.TryGetValue (JNIEnv.Target (handle), out var peer)) {
				JNIEnv.Release (handle, transfer);
				return peer;
			}
			var connector = type.GetCustomAttribute<RegisterAttribute> ()?.Connector;
			var created = string.IsNullOrEmpty (connector) ? type : type.Assembly.GetType (connector)!;
			return Activator.CreateInstance (created, BindingFlags.DoNotWrapExceptions | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [handle, transfer], null)!;
		}
	}
}
