/*
 * Tests the assembly utilities by checking their observable effects: a copy into a folder, a
 * resolver running in a second app domain, a reflector that logs failed loads, and a host string
 * rethrown as a managed exception. Each test makes its own temporary files, domain or handler and
 * drops it at the end, so no test depends on another.
 */
using System;
using System.IO;
using Agilent.VEE.Utils;
using Xunit;

public unsafe class UtilsTests
{
	[Fact]
	public void AssembliesAreCopiedOnceAndRemoved()
	{
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");
		string copied = null;
		File.WriteAllText(source, "assembly");

		// The first copy returns 1 and sets copied to the source's file name inside folder.
		Assert.Equal(1, Vee2NetUtils.CopyAssemblyToDirectory(folder, source, 0, ref copied));
		Assert.Equal(Path.Combine(folder, Path.GetFileName(source)), copied);
		Assert.Equal("assembly", File.ReadAllText(copied));
		// "same len" has the same eight characters as "assembly", and both files get one
		// timestamp, so the next copy reports 1 yet leaves the stale content in place.
		File.WriteAllText(copied, "same len");
		File.SetLastWriteTime(copied, new DateTime(2020, 1, 1));
		File.SetLastWriteTime(source, new DateTime(2020, 1, 1));
		Assert.Equal(1, Vee2NetUtils.CopyAssemblyToDirectory(folder, source));
		Assert.Equal("same len", File.ReadAllText(copied));
		// A source that does not exist makes the copy return 0.
		Assert.Equal(0, Vee2NetUtils.CopyAssemblyToDirectory(folder, source + ".missing"));
		Vee2NetUtils.RemoveAssemblyFromDirectory(folder, source);
		Assert.False(File.Exists(copied));
	}

	[Fact]
	public void ResolverFindsTheRuntimeInASecondDomain()
	{
		string runtimePath = typeof(Managed2Vee).Assembly.Location;
		AppDomainSetup setup = new AppDomainSetup();
		setup.ApplicationBase = Path.GetTempPath();
		AppDomain domain = AppDomain.CreateDomain("resolver", null, setup);

		// The resolver is built inside the new domain from vee2net.dll beside the runtime
		// assembly, with the runtime path and "HostRun" as its arguments.
		domain.CreateInstanceFromAndUnwrap(Path.Combine(Path.GetDirectoryName(runtimePath), "vee2net.dll"), typeof(VeeResolver).FullName, false, 0, null, new object[] { runtimePath, "HostRun" }, null, null);
		// Mono finds an assembly that the process has loaded by its own name in any domain, so the
		// names asked for are others that begin with the resolver's names, in another case.
		Assert.IsType<Managed2Vee>(domain.CreateInstanceAndUnwrap("hostrun.XmlSerializers", "Managed2Vee"));
		Assert.IsType<Vee2NetUtils>(domain.CreateInstanceAndUnwrap("vee2net.XmlSerializers", "Vee2NetUtils"));
		AppDomain.Unload(domain);
	}

	[Fact]
	public void ReflectorRecordsEachUnresolvedAssemblyOnce()
	{
		AssemblyReflector reflector = new Vee2Net(null, null).GetAssemblyReflector();
		WeakReference target;

		reflector.InstallResolveEventHandler();
		// Two failed loads of one name leave a single entry in UnresolvedAssemblies.
		Assert.Throws<FileNotFoundException>(() => AppDomain.CurrentDomain.Load("NoSuchAssembly"));
		Assert.Throws<FileNotFoundException>(() => AppDomain.CurrentDomain.Load("NoSuchAssembly"));
		Assert.Equal(new object[] { "NoSuchAssembly" }, reflector.UnresolvedAssemblies.ToArray());
		reflector.UninstallResolveEventHandler();
		// Uninstalling the handler drops the list entirely rather than emptying it.
		Assert.Null(reflector.UnresolvedAssemblies);
		Assert.Throws<FileNotFoundException>(() => AppDomain.CurrentDomain.Load("NoSuchAssembly"));
		// The weak reference lets the test see that FreeGCHandle released the object behind the
		// handle.
		reflector.FreeGCHandle(new IntPtr(Host.Handle(out target)));
		Assert.True(Host.Freed(target));
	}

	[Fact]
	public void HostMessageBecomesAManagedException()
	{
		// The ANSI string from the host becomes the message of a plain Exception.
		Assert.Equal("from the host", Assert.Throws<Exception>(() => Module.throwManagedException(Host.Ansi("from the host"))).Message);
	}
}
