using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// The host program's side of the tests: its view records (laid out as in stubs/hostapi.c), its
/// strings and VARIANTs, and what it prints to stderr.
/// </summary>
static unsafe class Host
{
	public static void* NewView()
	{
		return Module.sc_calloc(3, sizeof(void*));
	}

	public static IntPtr ViewWindow(void* view)
	{
		return *(IntPtr*)view;
	}

	public static string ViewText(void* view)
	{
		return new string(*(sbyte**)((byte*)view + sizeof(void*)));
	}

	public static int ViewTextLength(void* view)
	{
		return *(int*)((byte*)view + 2 * sizeof(void*));
	}

	public static sbyte* Ansi(string text)
	{
		return Module.MarshalAndCopyStringToAnsi(text);
	}

	public static T Target<T>(void* handle)
	{
		return (T)GCHandle.FromIntPtr(new IntPtr(handle)).Target;
	}

	public static IntPtr ParentOf(Control control)
	{
		CreateParams createParams = (CreateParams)typeof(Control).GetProperty("CreateParams", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(control, null);
		return createParams.Parent;
	}

	public static IntPtr Variant(object value)
	{
		IntPtr variant = Marshal.AllocHGlobal(8 + 2 * IntPtr.Size);
		Marshal.GetNativeVariantForObject(value, variant);
		return variant;
	}

	/// <summary>
	/// A GCHandle of a new object that only the handle keeps alive, and a weak reference to it.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void* Handle(out WeakReference target)
	{
		object value = new object();
		target = new WeakReference(value);
		return GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	public static bool Freed(WeakReference target)
	{
		GC.Collect();
		GC.WaitForPendingFinalizers();
		return !target.IsAlive;
	}

	[DllImport("libc")]
	static extern int dup(int fd);
	[DllImport("libc")]
	static extern int dup2(int fd, int fd2);

	public static string Stderr(Action action)
	{
		string path = Path.GetTempFileName();
		using (FileStream file = new FileStream(path, FileMode.Create))
		{
			int saved = dup(2);
			dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
			try
			{
				action();
			}
			finally
			{
				dup2(saved, 2);
			}
		}
		return File.ReadAllText(path);
	}
}
