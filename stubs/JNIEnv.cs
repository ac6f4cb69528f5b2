// Stand-in for the Android runtime's Java bridge and the Java VM behind it: a table of live local
// and global references to Java-side classes and objects, whose methods are managed delegates.
using System.Reflection;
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
		public static Delegate CreateDelegate (Delegate dlg) => dlg;
	}

	public class XAPeerMembers (string jniPeerTypeName, Type managedPeerType) : JniPeerMembers (jniPeerTypeName, managedPeerType);

	// A Java class, its methods keyed by name and signature; a Java object with a string, array elements or Feature fields.
	record JClass (string Name, string[] Interfaces, Dictionary<string, Delegate> Methods);

	record JObj (JClass Class, object? Value);

	public static class JNIEnv
	{
		static readonly Dictionary<string, JClass> classes = new ();
		static readonly Dictionary<nint, (object Target, bool Global)> refs = new ();
		static readonly List<string> methodIds = new ();
		static nint lastRef;

		internal static JClass Class (string name) => classes.TryGetValue (name, out var c) ? c : classes [name] = new (name, [], new ());

		public static void DefineClass (string name, string[] interfaces, params (string NameAndSignature, Delegate Body)[] methods)
			=> classes [name] = new (name, interfaces, methods.ToDictionary (m => m.NameAndSignature, m => m.Body));

		public static nint NewObject (string className, object? value = null) => NewRef (new JObj (Class (className), value), false);

		public static int LiveReferences (string? className = null)
			=> refs.Values.Count (r => className == null || (r.Target as JClass ?? ((JObj) r.Target).Class).Name == className);

		internal static nint NewRef (object target, bool global)
		{
			refs [++lastRef] = (target, global);
			return lastRef;
		}

		internal static object Target (nint handle)
			=> refs.TryGetValue (handle, out var r) ? r.Target : throw new ArgumentException ($"No live reference {handle}.");

		static JObj Object (nint handle) => (JObj) Target (handle);

		static void Delete (nint handle, bool global)
		{
			if (Target (handle) != null && refs [handle].Global != global)
				throw new ArgumentException ($"Reference {handle} is not {(global ? "global" : "local")}.");
			refs.Remove (handle);
		}

		public static nint NewGlobalRef (nint handle) => NewRef (Target (handle), true);
		public static void DeleteGlobalRef (nint handle) => Delete (handle, true);
		public static void DeleteLocalRef (nint handle) => Delete (handle, false);

		internal static void Release (nint handle, JniHandleOwnership transfer)
		{
			if (transfer != JniHandleOwnership.DoNotTransfer)
				Delete (handle, transfer == JniHandleOwnership.TransferGlobalRef);
		}

		public static nint GetObjectClass (nint handle) => NewRef (Object (handle).Class, false);

		public static bool IsInstanceOf (nint handle, nint classHandle)
		{
			var c = Object (handle).Class;
			var name = ((JClass) Target (classHandle)).Name;
			return c.Name == name || c.Interfaces.Contains (name);
		}

		public static string GetClassNameFromInstance (nint handle) => Object (handle).Class.Name.Replace ('/', '.');

		public static nint GetMethodID (nint classHandle, string name, string signature)
		{
			_ = ((JClass) Target (classHandle)).Methods [name + signature];
			if (!methodIds.Contains (name + signature))
				methodIds.Add (name + signature);
			return methodIds.IndexOf (name + signature) + 1;
		}

		public static nint CallObjectMethod (nint handle, nint methodId)
		{
			var method = Object (handle).Class.Methods [methodIds [(int) methodId - 1]];
			return (nint) method.Method.Invoke (method.Target, BindingFlags.DoNotWrapExceptions, null, [(nint) 0, handle], null)!;
		}

		public static nint NewArray<T> (T[] array) where T : IJavaObject
			=> NewRef (new JObj (Class ("[Ljava/lang/Object;"), array.Select (e => Target (e.Handle)).ToArray ()), false);

		public static Array GetArray (nint arrayHandle, JniHandleOwnership transfer, Type elementType)
		{
			var elements = (object[]) Object (arrayHandle).Value!;
			var array = Array.CreateInstance (elementType, elements.Length);
			for (int i = 0; i < elements.Length; i++)
				array.SetValue (Java.Lang.Object.GetObject (NewRef (elements [i], false), JniHandleOwnership.TransferLocalRef, elementType), i);
			Release (arrayHandle, transfer);
			return array;
		}
	}
}

namespace Java.Interop
{
	public interface IJavaPeerable { }

	public readonly record struct JniObjectReference (nint Handle);

	public record JniType (JniObjectReference PeerReference);

	public class JniPeerMembers (string jniPeerTypeName, Type managedPeerType)
	{
		public JniType JniPeerType { get; } = new (new (Android.Runtime.JNIEnv.NewRef (Android.Runtime.JNIEnv.Class (jniPeerTypeName), true)));
		public Type ManagedPeerType => managedPeerType;
	}
}
