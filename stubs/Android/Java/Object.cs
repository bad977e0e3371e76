// Stand-in for Mono.Android's Java.Lang.Object: the base of every Android peer type; no Java VM behind it.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object : IDisposable
	{
		static long nextHandle = 1;

		IntPtr handle;

		public Object()
		{
			handle = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));
		}

		public Object(IntPtr javaReference, JniHandleOwnership transfer)
		{
			// The ownership flag is ignored here, and a zero reference gets a fresh counter value
			// instead.
			handle = javaReference != IntPtr.Zero ? javaReference : new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));
		}

		public IntPtr Handle
		{
			get { return handle; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Here disposing only zeroes the handle; Mono.Android also releases the JNI reference.
			handle = IntPtr.Zero;
		}

		public static implicit operator Object(int value)
		{
			return new Integer(value);
		}
	}

	public sealed partial class Integer : Object
	{
		readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public int IntValue()
		{
			return value;
		}

		public override string ToString()
		{
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public override bool Equals(object obj)
		{
			Integer other = obj as Integer;
			return other != null && other.value == value;
		}

		public override int GetHashCode()
		{
			return value;
		}
	}

	/// <summary>Text handed to Java APIs (TextView.OnTextChanged); ToString gives the text.</summary>
	public partial interface ICharSequence
	{
		int Length();
	}

	public partial class String : Object, ICharSequence
	{
		readonly string value;

		public String(string value)
		{
			this.value = value ?? "";
		}

		public int Length()
		{
			return value.Length;
		}

		public override string ToString()
		{
			return value;
		}
	}
}
