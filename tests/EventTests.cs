/*
 * Drives the host's event bridge against an EventSource. Connect builds a sink record and a
 * one-name list, lets Module.InitializeEvent fill the sink for a given Vee2Net, and hands
 * dotNetEventConnect the COM pointer of m_source. Each test then raises the event with stdout
 * redirected, so whatever Managed2Vee.CallEventHandler prints shows whether the host was reached.
 * A connected bridge prints a line; a disconnected one, or one that was never made, leaves the
 * output empty.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public class EventSource : MarshalByRefObject
{
	public event EventHandler Fired;

	/// <summary>
	/// Captures stdout only while the handlers run and restores it in finally, even when a handler
	/// throws; with no subscribers the result is the empty string.
	/// </summary>
	public string Raise()
	{
		StringWriter output = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(output);
		try
		{
			if (Fired != null)
			{
				Fired(this, EventArgs.Empty);
			}
		}
		finally
		{
			Console.SetOut(stdout);
		}
		return output.ToString();
	}
}

public unsafe class EventTests
{
	EventSource m_source = new EventSource();

	DotNetEvent* Connect(Vee2Net vee2Net, tagASSEMTYPEINFO* typeInfo, out int connected)
	{
		// The sink is seven pointer slots of native memory; the tests later expect slot 0 to be
		// null once the bridge is gone or was never made.
		DotNetEvent* sink = (DotNetEvent*)Module.@new((uint)(7 * sizeof(void*)));
		sbyte** names = (sbyte**)Module.sc_calloc(1, sizeof(void*));
		names[0] = Host.Ansi("obj_Fired");
		// The port id (void*)7 comes back as "from port 7" in the printed line; the name list
		// holds one event function name.
		Module.InitializeEvent(sink, (void*)7, typeInfo, (IUnknown*)Marshal.GetIUnknownForObject(vee2Net), 1, names);
		void* source = Marshal.GetIUnknownForObject(m_source).ToPointer();
		// The connect result is 1 when the bridge was set up and 0 when it could not be generated,
		// as the tests below expect.
		connected = Module.dotNetEventConnect(&source, sink);
		return sink;
	}

	DotNetEvent* Connect(string runtimePath, tagASSEMTYPEINFO* typeInfo, out int connected)
	{
		// Builds a Vee2Net in the test's own domain; a runtime path to a file that does not exist
		// makes bridge generation fail.
		return Connect(new Vee2Net(new Managed2Vee(), runtimePath), typeInfo, out connected);
	}

	[Fact]
	public void EventOfAnObjectInTheWrappersDomainReachesTheHostUntilDisconnected()
	{
		string runtimePath = typeof(Managed2Vee).Assembly.Location;
		// The domain is not unloaded: Mono aborts on unloading a domain whose objects have COM wrappers.
		AppDomainSetup setup = new AppDomainSetup();
		setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
		AppDomain domain = AppDomain.CreateDomain("events", null, setup);
		// Managed2Vee is created inside the new domain, so the object the bridge calls lives
		// beside Vee2Net.
		object managed2Vee = domain.CreateInstanceAndUnwrap("hostrun", "Managed2Vee");
		Vee2Net vee2Net = (Vee2Net)domain.CreateInstanceAndUnwrap("vee2net", "Vee2Net", false, 0, null, new object[] { managed2Vee, runtimePath }, null, null);
		// The source is created through Vee2Net, so it lives in the wrapper's domain; m_source
		// holds a proxy to it, and Raise runs there and captures that domain's stdout.
		m_source = (EventSource)Marshal.GetObjectForIUnknown(vee2Net.CreateInstance("tests", "EventSource", new IntPtr[0], 0));
		int connected;
		DotNetEvent* sink = Connect(vee2Net, null, out connected);

		Assert.Equal(1, connected);
		Assert.StartsWith("Fired from port 7", m_source.Raise());
		Assert.Equal(1, Module.dotNetEventDisconnect(sink));
		Assert.Equal("", m_source.Raise());
		// DestroyEvent with 0 is expected to return the sink itself and clear its slot 0; the sink
		// memory is released afterwards by dotNetEventDelete.
		Assert.True(Module.DestroyEvent(sink, 0) == sink);
		Assert.True(*(void**)sink == null);
		Module.dotNetEventDelete(sink);
	}

	[Fact]
	public void DeclaredTypeWithoutTheEventConnectsNothing()
	{
		// A type record whose slot 2 holds a GCHandle of typeof(object), a declared type with no
		// Fired event: connecting still reports 1, but nothing reaches the host.
		tagASSEMTYPEINFO* typeInfo = (tagASSEMTYPEINFO*)Module.sc_calloc(5, sizeof(void*));
		*(IntPtr*)((byte*)typeInfo + 2 * sizeof(void*)) = GCHandle.ToIntPtr(GCHandle.Alloc(typeof(object)));
		int connected;
		DotNetEvent* sink = Connect(typeof(Managed2Vee).Assembly.Location, typeInfo, out connected);

		Assert.Equal(1, connected);
		Assert.Equal("", m_source.Raise());
		Module.DestroyEvent(sink, 1);
	}

	[Fact]
	public void BridgeThatCannotBeGeneratedConnectsNothing()
	{
		int connected;
		// The runtime path names no existing file, so the connect call reports 0 and the sink's
		// slot 0 stays null.
		DotNetEvent* sink = Connect("missing-runtime.dll", null, out connected);

		Assert.Equal(0, connected);
		Assert.True(*(void**)sink == null);
		Assert.Equal("", m_source.Raise());
		Module.DestroyEvent(sink, 1);
	}
}
