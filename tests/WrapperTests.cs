/*
 * Treats a wrapper as three pointer-sized slots in unmanaged memory: slot 0 holds an ANSI name,
 * slot 1 a GC handle and slot 2 a GCHandle to an AppDomain. The tests write these slots directly
 * and then check what naming, initializing, destroying and releasing leave behind, followed by a
 * start and end of the library.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class WrapperTests
{
	Vee2NetWrapper* m_wrapper = (Vee2NetWrapper*)Marshal.AllocHGlobal(3 * sizeof(void*));

	void** Slot(int slot)
	{
		// Slot n sits n pointer widths past the start of the wrapper.
		return (void**)((byte*)m_wrapper + slot * sizeof(void*));
	}

	[Fact]
	public void WrapperIsNamedAndGetsItsFolder()
	{
		string name = "wrapper" + Guid.NewGuid().ToString("N");
		*Slot(0) = Marshal.StringToCoTaskMemAnsi(name).ToPointer();

		Assert.Equal(name, Module.GetWrapperName(m_wrapper, 0));
		// Mode 1 returns the name joined to the temp path and creates that folder.
		string folder = Module.GetWrapperName(m_wrapper, 1);
		Assert.Equal(Path.Combine(Path.GetTempPath(), name), folder);
		Assert.True(Directory.Exists(folder));
	}

	[Fact]
	public void InitializedWrapperHoldsNothingToRelease()
	{
		*Slot(1) = (void*)1;

		// InitializeWrapper returns the same pointer, and destroying it clears every slot,
		// including the 1 that was written first.
		Assert.True(Module.InitializeWrapper(m_wrapper) == m_wrapper);
		Module.DestroyWrapper(m_wrapper);
		Assert.True(*Slot(0) == null && *Slot(1) == null && *Slot(2) == null);
	}

	[Fact]
	public void ReleaseFreesTheHandlesAndUnloadsTheDomain()
	{
		WeakReference target;
		AppDomain domain = AppDomain.CreateDomain("wrapped");
		*Slot(0) = Marshal.StringToCoTaskMemAnsi("wrapped").ToPointer();
		*Slot(1) = Host.Handle(out target);
		*Slot(2) = GCHandle.ToIntPtr(GCHandle.Alloc(domain)).ToPointer();

		// Release frees the handle in slot 1, unloads the domain held in slot 2 and sets all three
		// slots to null.
		Module.ReleaseWrapper(m_wrapper);
		Assert.True(*Slot(0) == null && *Slot(1) == null && *Slot(2) == null);
		Assert.True(Host.Freed(target));
		Assert.Throws<AppDomainUnloadedException>(() => domain.CreateInstanceAndUnwrap("vee2net", "Vee2NetUtils"));
	}

	[Fact]
	public void LibraryStartsOnceAndEnds()
	{
		Assert.Equal(0, ManagedWrapper.minitialize());
		// A second initialize also returns 0.
		Assert.Equal(0, ManagedWrapper.minitialize());
		Assert.Equal(0, ManagedWrapper.mterminate());
	}
}
