// Stand-in for the Android runtime's Java bridge and the Java VM behind it: a table of live local
// and global references to Java-side classes and objects, whose methods are managed delegates;
// Java.Lang.Object, the managed peers; and the Java class com.google.android.gms.common.Feature.
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

	public interface IJavaObject { nint Handle { get; } }

	public sealed class RegisterAttribute (string name, string? signature = null, string? connector = null) : Attribute
	{
		public string Name => name;
		public string? Signature => signature;
		public string? Connector => connector;
		public bool DoNotGenerateAcw { get; set; }
	}

	public static class JNINativeWrapper
	{
		/// <summary>
		/// The delegate is returned as it is, while .NET for Android wraps it so that an exception
		/// thrown by managed code is caught before control goes back to Java.
		/// </summary>
		public static Delegate CreateDelegate (Delegate dlg) => dlg;
	}

	public class XAPeerMembers (string jniPeerTypeName, Type managedPeerType) : JniPeerMembers (jniPeerTypeName, managedPeerType);

	// Methods are keyed by name and signature; Value holds a string, array elements or Feature fields.
	record JClass (string Name, string[] Interfaces, Dictionary<string, Delegate> Methods);

	record JObj (JClass Class, object? Value);

	public static class JNIEnv
	{
		static readonly Dictionary<string, JClass> classes = new ();
		static readonly Dictionary<nint, object> refs = new ();
		static readonly List<string> methodIds = new ();
		static nint lastRef;

		internal static JClass Class (string name) => classes.TryGetValue (name, out var c) ? c : classes [name] = new (name, [], new ());

		public static void DefineClass (string name, string[] interfaces, params (string NameAndSignature, Delegate Body)[] methods)
			=> classes [name] = new (name, interfaces, methods.ToDictionary (m => m.NameAndSignature, m => m.Body));

		public static nint NewObject (string className, object? value = null) => NewRef (new JObj (Class (className), value));

		public static int LiveReferences (string className)
			=> refs.Values.Count (r => (r as JClass ?? ((JObj) r).Class).Name == className);

		internal static nint NewRef (object target)
		{
			refs [++lastRef] = target;
			return lastRef;
		}

		internal static object Target (nint handle) => refs [handle];

		static JObj Object (nint handle) => (JObj) Target (handle);

		public static nint NewGlobalRef (nint handle) => NewRef (Target (handle));
		public static void DeleteGlobalRef (nint handle) => DeleteLocalRef (handle);

		public static void DeleteLocalRef (nint handle)
		{
			if (!refs.Remove (handle))
				throw new KeyNotFoundException ($"No live reference {handle}.");
		}

		internal static void Release (nint handle, JniHandleOwnership transfer)
		{
			if (transfer != JniHandleOwnership.DoNotTransfer)
				DeleteLocalRef (handle);
		}

		public static nint GetObjectClass (nint handle) => NewRef (Object (handle).Class);

		public static bool IsInstanceOf (nint handle, nint classHandle)
		{
			var c = Object (handle).Class;
			var name = ((JClass) Target (classHandle)).Name;
			return c.Name == name || c.Interfaces.Contains (name);
		}

		public static string GetClassNameFromInstance (nint handle) => Object (handle).Class.Name.Replace ('/', '.');

		public static nint GetMethodID (nint classHandle, string name, string signature)
		{
			var key = name + signature;
			_ = ((JClass) Target (classHandle)).Methods [key];
			if (!methodIds.Contains (key))
				methodIds.Add (key);
			return methodIds.IndexOf (key) + 1;
		}

		public static nint CallObjectMethod (nint handle, nint methodId)
		{
			var method = Object (handle).Class.Methods [methodIds [(int) methodId - 1]];
			return (nint) method.Method.Invoke (method.Target, BindingFlags.DoNotWrapExceptions, null, [(nint) 0, handle], null)!;
		}

		public static nint NewArray<T> (T[] array) where T : IJavaObject
			=> NewRef (new JObj (Class ("[Ljava/lang/Object;"), array.Select (e => Target (e.Handle)).ToArray ()));

		public static Array GetArray (nint arrayHandle, JniHandleOwnership transfer, Type elementType)
		{
			var elements = (object[]) Object (arrayHandle).Value!;
			var array = Array.CreateInstance (elementType, elements.Length);
			for (int i = 0; i < elements.Length; i++)
				array.SetValue (Java.Lang.Object.GetObject (NewRef (elements [i]), JniHandleOwnership.TransferLocalRef, elementType), i);
			Release (arrayHandle, transfer);
			return array;
		}
	}
}

namespace Java.Interop
{
	/// <summary>
	/// The interface is empty here, while the Java.Interop one declares peer members such as
	/// PeerReference.
	/// </summary>
	public interface IJavaPeerable { }

	public readonly record struct JniObjectReference (nint Handle);

	public record JniType (JniObjectReference PeerReference);

	public class JniPeerMembers (string jniPeerTypeName, Type managedPeerType)
	{
		public JniType JniPeerType { get; } = new (new (Android.Runtime.JNIEnv.NewRef (Android.Runtime.JNIEnv.Class (jniPeerTypeName))));
		public Type ManagedPeerType => managedPeerType;
	}
}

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

		/// <summary>
		/// The Java class is defined at run time from the managed type's name and its registered
		/// interfaces, unlike .NET for Android, where that class is a callable wrapper generated at
		/// build time.
		/// </summary>
		protected Object ()
		{
			var name = GetType ().FullName!.Replace ('.', '/');
			var bound = GetType ().GetInterfaces ().Where (i => i.IsDefined (typeof (RegisterAttribute)));
			JNIEnv.DefineClass (name, bound.Select (i => i.GetCustomAttribute<RegisterAttribute> ()!.Name).ToArray (),
				bound.SelectMany (i => i.GetMethods ().Select (m => Bind (i, m.GetCustomAttribute<RegisterAttribute> ()!))).ToArray ());
			Handle = JNIEnv.NewObject (name);
			peers [JNIEnv.Target (Handle)] = this;
		}

		// The connector reads "Handler:Type, Assembly"; the type is looked up beside the interface.
		static (string, Delegate) Bind (Type bound, RegisterAttribute method)
		{
			var parts = method.Connector!.Split (':', ',');
			var handler = bound.Assembly.GetType (parts [1])!.GetMethod (parts [0], BindingFlags.Static | BindingFlags.NonPublic)!;
			return (method.Name + method.Signature, (Delegate) handler.Invoke (null, null)!);
		}

		/// <summary>
		/// A fixed null is returned here, while Java.Lang.Object in .NET for Android returns the
		/// peer members for java/lang/Object.
		/// </summary>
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
			var created = connector == null ? type : type.Assembly.GetType (connector)!;
			return Activator.CreateInstance (created, BindingFlags.DoNotWrapExceptions | BindingFlags.Instance | BindingFlags.Public, null, [handle, transfer], null)!;
		}
	}
}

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
