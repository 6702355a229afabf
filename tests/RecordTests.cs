/*
 * Builds the host's records by hand in sc_calloc memory, passes them to Module's record functions
 * and reads the results back by slot. Slot, Tail and Text address a pointer slot, the bytes after
 * an assembly record's 17 slots, and the ANSI string held in a slot. Each test covers one group of
 * operations: symbol tables, presence checks, copying, merging, crossing type library and assembly
 * fields, freeing lists, and ANSI copying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>
/// The assembly records in the slot layout of Module (a slot is a pointer wide) and the host's
/// symbol table in the layout of stubs/hostapi.c: a table holds its namespace list and its type
/// list, a symbol its next symbol, its name and its type handle.
/// </summary>
public unsafe class RecordTests
{
	static void** Slot(void* record, int slot)
	{
		return (void**)((byte*)record + slot * sizeof(void*));
	}

	static byte* Tail(void* record, int offset)
	{
		// The tail starts right after the 17 pointer slots; records here give it 12 bytes, used as
		// a byte at 1, ushorts at 2 and 4 and an int at 8.
		return (byte*)record + 17 * sizeof(void*) + offset;
	}

	static string Text(void* record, int slot)
	{
		// A null slot reads as null rather than as an empty string.
		return *Slot(record, slot) == null ? null : new string((sbyte*)*Slot(record, slot));
	}

	static tagASSEMBLYINFO* Assembly(string name, string location, tagASSEMBLYINFO* next = null)
	{
		// Slot 0 links the next assembly, slot 11 holds the name and slot 12 the location.
		tagASSEMBLYINFO* assembly = (tagASSEMBLYINFO*)Module.sc_calloc(1, 17 * sizeof(void*) + 12);
		*Slot(assembly, 0) = next;
		*Slot(assembly, 11) = Host.Ansi(name);
		*Slot(assembly, 12) = Host.Ansi(location);
		return assembly;
	}

	static tagASSEMTYPEINFO* Type(string name, tagASSEMTYPEINFO* next = null)
	{
		// Slot 0 links the next type and slot 1 holds the name; other tests put a type GCHandle in
		// slot 2 and class info in slot 4.
		tagASSEMTYPEINFO* typeInfo = (tagASSEMTYPEINFO*)Module.sc_calloc(5, sizeof(void*));
		*Slot(typeInfo, 0) = next;
		*Slot(typeInfo, 1) = Host.Ansi(name);
		return typeInfo;
	}

	static List<string> Symbols(tagASSEMBLYINFO* assembly, int list)
	{
		List<string> names = new List<string>();
		// Slot 4 of an assembly holds its symbol table; list 0 is the namespace list and list 1
		// the type list, each a chain linked through slot 0 with the name in slot 1.
		for (void* symbol = *Slot(*Slot(assembly, 4), list); symbol != null; symbol = *Slot(symbol, 0))
		{
			names.Add(Text(symbol, 1));
		}
		// Sorting keeps the checks independent of the order in which symbols were linked.
		names.Sort();
		return names;
	}

	[Fact]
	public void SymbolTableHoldsEveryNamespace()
	{
		tagASSEMBLYINFO* assembly = Assembly("Lib", null);

		Module.createSymbolTableForAssembly(assembly, new ArrayList { "Lib", "Lib.Parts" });
		Assert.Equal(new[] { "Lib", "Lib.Parts" }, Symbols(assembly, 0));
	}

	[Fact]
	public void NamespacelessTypesAreAddedThenRemoved()
	{
		tagASSEMBLYINFO* second = Assembly("Other", null);
		tagASSEMBLYINFO* first = Assembly("Lib", null, second);
		Module.createSymbolTableForAssembly(first, new ArrayList());
		Module.createSymbolTableForAssembly(second, new ArrayList());
		*Slot(first, 1) = Type("Widget", Type("Lib.Gadget"));
		*Slot(first, 3) = Type("Knob");
		*Slot(second, 2) = Type("Solo");

		// Slots 1, 2 and 3 of an assembly hold type lists. With 1, the namespaceless types across
		// the assembly chain are added: Widget and Knob to first and Solo to second, while
		// Lib.Gadget, which has a namespace, is left out.
		Module.updateSymbolTablesForNamespacelessTypes(first, 1);
		Assert.Equal(new[] { "Knob", "Widget" }, Symbols(first, 1));
		Assert.Equal(new[] { "Solo" }, Symbols(second, 1));
		// With 0 the same types are removed, leaving both type lists empty.
		Module.updateSymbolTablesForNamespacelessTypes(first, 0);
		Assert.Empty(Symbols(first, 1));
		Assert.Empty(Symbols(second, 1));
	}

	[Fact]
	public void PresenceOfNamespacesAndAssemblies()
	{
		tagASSEMBLYINFO* list = Assembly("A", null, Assembly("B", @"C:\Lib\B.dll"));

		// A null list and a list with no namespace count give 0; setting the int in slot 5 of the
		// second assembly, B, to 2 gives 1.
		Assert.Equal(0, Module.isAnyAssemblyNamespacePresent(null));
		Assert.Equal(0, Module.isAnyAssemblyNamespacePresent(list));
		*(int*)Slot(*Slot(list, 0), 5) = 2;
		Assert.Equal(1, Module.isAnyAssemblyNamespacePresent(list));
		// Locations are compared without regard to case, so c:\lib\b.DLL matches B; an assembly
		// that matches only by name, or whose location is in no record, is not found.
		Assert.Equal(1, Module.isAssemblyPresent(list, Assembly("X", @"c:\lib\b.DLL")));
		Assert.Equal(0, Module.isAssemblyPresent(list, Assembly("A", null)));
		Assert.Equal(0, Module.isAssemblyPresent(list, Assembly("X", @"C:\Lib\A.dll")));
	}

	[Fact]
	public void CopiesOwnNewStrings()
	{
		tagASSEMBLYINFO* assembly = Assembly("Lib", "Lib, Version=1.0");
		for (int slot = 10; slot <= 16; slot++)
		{
			*Slot(assembly, slot) = Host.Ansi("field " + slot);
		}
		*Tail(assembly, 1) = 1;
		*(ushort*)Tail(assembly, 2) = 3;
		*(ushort*)Tail(assembly, 4) = 4;
		*(int*)Tail(assembly, 8) = 1033;

		// The strings in slots 10 to 16 are expected to come back as new copies with equal text,
		// and the tail values are expected to be copied unchanged.
		tagASSEMBLYINFO* copy = Module.copyAssemblyInfo(assembly);
		for (int slot = 10; slot <= 16; slot++)
		{
			Assert.Equal("field " + slot, Text(copy, slot));
			Assert.True(*Slot(copy, slot) != *Slot(assembly, slot));
		}
		Assert.Equal(1, *Tail(copy, 1));
		Assert.Equal(3, *(ushort*)Tail(copy, 2));
		Assert.Equal(4, *(ushort*)Tail(copy, 4));
		Assert.Equal(1033, *(int*)Tail(copy, 8));
		Assert.True(Module.copyAssemblyInfo(null) == null);

		// A type library record holds strings in slots 6 to 9, then two ushorts and an int after
		// its ten slots.
		tagTYPELIBINFO* typeLib = (tagTYPELIBINFO*)Module.sc_calloc(1, 10 * sizeof(void*) + 8);
		for (int slot = 6; slot <= 9; slot++)
		{
			*Slot(typeLib, slot) = Host.Ansi("library " + slot);
		}
		*(ushort*)((byte*)typeLib + 10 * sizeof(void*)) = 2;
		*(ushort*)((byte*)typeLib + 10 * sizeof(void*) + 2) = 5;
		*(int*)((byte*)typeLib + 10 * sizeof(void*) + 4) = 9;
		tagASSEMBLYINFO* fromTypeLib = Module.copyTypeLibInfoToAssemblyInfo(typeLib);
		// Slots 6 and 7 map to 10 and 11 and slots 8 and 9 map to 13 and 14, while slot 12 stays
		// null; the ushorts and the int land in the assembly tail at 2, 4 and 8.
		Assert.Equal(new[] { "library 6", "library 7", null, "library 8", "library 9" }, new[] { Text(fromTypeLib, 10), Text(fromTypeLib, 11), Text(fromTypeLib, 12), Text(fromTypeLib, 13), Text(fromTypeLib, 14) });
		Assert.Equal(2, *(ushort*)Tail(fromTypeLib, 2));
		Assert.Equal(5, *(ushort*)Tail(fromTypeLib, 4));
		Assert.Equal(9, *(int*)Tail(fromTypeLib, 8));
	}

	[Fact]
	public void MergeAppendsNewAssembliesAndDropsKnownOnes()
	{
		tagASSEMBLYINFO* dest = Assembly("Alpha", null);
		tagASSEMBLYINFO* beta = Assembly(null, "Beta, Version=1.0");

		// ALPHA matches dest's Alpha regardless of case and is dropped; beta is appended after
		// dest with its next link cleared, and its null name is filled in as Beta from the text in
		// slot 12.
		Module.mergeAssemblyInfo(dest, Assembly("ALPHA", null, beta));
		Assert.True(*Slot(dest, 0) == beta);
		Assert.Equal("Beta", Text(beta, 11));
		Assert.True(*Slot(beta, 0) == null);

		// A null destination leaves the source and its chain untouched.
		Module.mergeAssemblyInfo(null, dest);
		Assert.True(*Slot(dest, 0) == beta);
	}

	[Fact]
	public void TypeLibraryAndAssemblyFieldsCrossOver()
	{
		tagASSEMBLYINFO* typeLib = Assembly(null, null);
		tagASSEMBLYINFO* assembly = Assembly("Lib", "Lib, Version=1.0");
		*Slot(typeLib, 10) = Host.Ansi("title");
		*Slot(typeLib, 13) = Host.Ansi("file.tlb");
		*(int*)Tail(typeLib, 8) = 7;
		*Slot(assembly, 16) = Host.Ansi("code base");
		*Tail(assembly, 1) = 1;

		// Each call fills the first record from the second: the assembly takes slots 10 and 13 and
		// the tail int from the type library, and the type library takes slots 11, 12 and 16 and
		// the tail byte from the assembly.
		Module.addTlbInfoToAssemblyInfo(assembly, typeLib);
		Module.addAssemblyInfoToTlbInfo(typeLib, assembly);
		Assert.Equal("title", Text(assembly, 10));
		Assert.Equal("file.tlb", Text(assembly, 13));
		Assert.Equal(7, *(int*)Tail(assembly, 8));
		Assert.Equal("Lib", Text(typeLib, 11));
		Assert.Equal("Lib, Version=1.0", Text(typeLib, 12));
		Assert.Equal("code base", Text(typeLib, 16));
		Assert.Equal(1, *Tail(typeLib, 1));
	}

	[Fact]
	public void ListsAreFreedWithWhatTheyHold()
	{
		tagASSEMBLYINFO* assembly = Assembly("Lib", "Lib", Assembly("Other", null));
		// Weak references show whether the GCHandles stored in the records are released when the
		// lists are freed.
		WeakReference typeTarget;
		WeakReference memberTarget;
		tagASSEMTYPEINFO* type = Type("Widget");
		*Slot(type, 2) = Host.Handle(out typeTarget);
		// The class info holds a count of 1 and a one-entry array of name pointers; it is hung in
		// slot 4 of the type.
		void* classInfo = Module.sc_calloc(2, sizeof(void*));
		*(int*)classInfo = 1;
		*Slot(classInfo, 1) = Module.sc_calloc(1, sizeof(void*));
		**(sbyte***)Slot(classInfo, 1) = Host.Ansi("Click");
		*Slot(type, 4) = classInfo;
		*Slot(assembly, 2) = type;

		// The browse record has a nested block in slot 0, a name in slot 1 and a member GCHandle
		// in slot 2.
		tagASSEMBROWSEINFO* browse = (tagASSEMBROWSEINFO*)Module.sc_calloc(4, sizeof(void*));
		*Slot(browse, 0) = Module.sc_calloc(4, sizeof(void*));
		*Slot(browse, 1) = Host.Ansi("Count");
		*Slot(browse, 2) = Host.Handle(out memberTarget);

		// Both free functions return null; the checks that follow show that every stored GCHandle
		// was released along with its list.
		Assert.True(Module.freeAssemblyInfoList(assembly) == null);
		Assert.True(Module.freeAssemblyBrowseInfoList(browse) == null);
		Assert.True(Host.Freed(typeTarget));
		Assert.True(Host.Freed(memberTarget));
	}

	[Fact]
	public void StringsAreCopiedToAnsi()
	{
		// null gives a null pointer, while an empty string gives a valid empty ANSI string.
		Assert.True(Module.MarshalAndCopyStringToAnsi(null) == null);
		Assert.Equal("", new string(Module.MarshalAndCopyStringToAnsi("")));
		Assert.Equal("text", new string(Module.MarshalAndCopyStringToAnsi("text")));
	}
}
