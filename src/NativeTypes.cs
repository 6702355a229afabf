using System.Runtime.CompilerServices;

// The native types of the host program and of the system that Module's functions take by
// pointer. Their fields are reached by offset in Module, so they stay opaque here; tagRECT is
// read by name.

[NativeCppClass]
internal struct tagVARIANT
{
}

[NativeCppClass]
internal struct ITypeLib
{
}

[NativeCppClass]
internal struct IUnknown
{
}

[NativeCppClass]
internal struct HINSTANCE__
{
}

[NativeCppClass]
internal struct HKEY__
{
}

[NativeCppClass]
internal struct HWND__
{
}

[NativeCppClass]
internal struct HDC__
{
}

[NativeCppClass]
internal struct tagGUID
{
}

[NativeCppClass]
internal struct tagPOINT
{
}

[NativeCppClass]
internal struct tagRECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}

[NativeCppClass]
internal struct _property
{
}

[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
}

[NativeCppClass]
internal struct Vee2NetWrapper
{
}

[NativeCppClass]
internal struct DotNetEvent
{
}

[NativeCppClass]
internal struct tagASSEMTYPEINFO
{
}

[NativeCppClass]
internal struct tagASSEMBLYINFO
{
}

[NativeCppClass]
internal struct tagTYPELIBINFO
{
}

[NativeCppClass]
internal struct tagASSEMBROWSEINFO
{
}
