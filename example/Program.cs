using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Does the host program's part: a panel window holding a note box and a property grid, and a
/// second AppDomain in which a Vee2Net builds a string through InvokeMember.
/// </summary>
static unsafe class Program
{
	[STAThread]
	static void Main()
	{
		Form panel = new Form();
		panel.Text = "Host panel";
		panel.ClientSize = new Size(640, 300);
		void* parent = panel.Handle.ToPointer();

		// The views are the host's records (see stubs/hostapi.c): a window handle, a text and its length.
		void* noteView = Module.sc_calloc(3, sizeof(void*));
		void* gridView = Module.sc_calloc(3, sizeof(void*));
		void* noteWindow;
		void* gridWindow;
		void* note = Module.GetDotNetTextBox(&noteWindow, parent, noteView, 10, 10, 300, 280, false, false, false);
		IntPtr rtf = Marshal.StringToHGlobalAnsi(@"{\rtf1\ansi A note from the {\b host program}.\par}");
		Module.SetDotNetWindowText(note, (sbyte*)rtf.ToPointer());
		Marshal.FreeHGlobal(rtf);
		Module.CreatePropertyGrid(&gridWindow, parent, gridView, 320, 10, 310, 280);
		Module.CreateProxyClass(gridView);

		string folder = AppDomain.CurrentDomain.BaseDirectory;
		string runtimePath = typeof(Managed2Vee).Assembly.Location;
		AppDomainSetup setup = new AppDomainSetup();
		setup.ApplicationBase = folder;
		AppDomain domain = AppDomain.CreateDomain("vee2net", null, setup);
		domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, "vee2net.dll"), "Agilent.VEE.Utils.VeeResolver", false, 0, null,
			new object[] { runtimePath, Path.GetFileNameWithoutExtension(runtimePath) }, null, null);
		Vee2Net vee2Net = (Vee2Net)domain.CreateInstanceAndUnwrap("vee2net", "Vee2Net", false, 0, null, new object[] { new Managed2Vee(), runtimePath }, null, null);

		IntPtr builder = vee2Net.CreateInstance("mscorlib", "System.Text.StringBuilder", new IntPtr[0], 0);
		IntPtr argument = Marshal.AllocHGlobal(8 + 2 * IntPtr.Size);
		IntPtr result = Marshal.AllocHGlobal(8 + 2 * IntPtr.Size);
		string typeName = null;
		short method = 1;
		Marshal.GetNativeVariantForObject("Built through InvokeMember", argument);
		vee2Net.InvokeMember(IntPtr.Zero, null, builder, IntPtr.Zero, ref method, "Append", new IntPtr[] { argument }, 1, 0, ref result, ref typeName);
		vee2Net.InvokeMember(IntPtr.Zero, null, builder, IntPtr.Zero, ref method, "ToString", new IntPtr[0], 0, 0, ref result, ref typeName);
		Console.WriteLine(Marshal.GetObjectForNativeVariant(result));

		Application.Run(panel);
	}
}
