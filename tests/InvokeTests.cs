/*
 * Exercises Vee2Net's member invocation the way the host uses it. Arguments become native
 * VARIANTs, the target object goes in as its IUnknown pointer, and the result is read back from
 * the shared m_result VARIANT. m_typeName is set only when a result comes back as an object
 * reference rather than as data, so the tests check it after calls that return such objects.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public class InvokeTests
{
	Vee2Net m_vee2Net = new Vee2Net(new Managed2Vee(), typeof(Managed2Vee).Assembly.Location);
	/// <summary>
	/// One VARIANT buffer, starting out holding null, is reused for every call's result.
	/// </summary>
	IntPtr m_result = Host.Variant(null);
	string m_typeName;

	object Invoke(object target, short flags, string member, params object[] args)
	{
		return Invoke(IntPtr.Zero, target, flags, member, args);
	}

	object Invoke(IntPtr declaredType, object target, short flags, string member, params object[] args)
	{
		IntPtr[] variants = Array.ConvertAll(args, Host.Variant);
		// numOutArgs is 0, so the argument VARIANTs are not written back after the call.
		m_vee2Net.InvokeMember(declaredType, null, Marshal.GetIUnknownForObject(target), IntPtr.Zero, ref flags, member, variants, args.Length, 0, ref m_result, ref m_typeName);
		return Marshal.GetObjectForNativeVariant(m_result);
	}

	[Fact]
	public void InstanceMethodReturnsAString()
	{
		Assert.Equal("a-b", Invoke("a+b", 1, "Replace", "+", "-"));
		Assert.Null(m_typeName);
	}

	[Fact]
	public void MemberMissingOnTheDeclaredTypeIsCalledOnTheObjectsType()
	{
		// IComparable has no ToUpper, so the call falls back to string, the object's real type,
		// and returns ABC.
		Assert.Equal("ABC", Invoke(GCHandle.ToIntPtr(GCHandle.Alloc(typeof(IComparable))), "abc", 1, "ToUpper"));
	}

	[Fact]
	public void ParameterlessMethodIsCalledWhenReadAsAProperty()
	{
		// Flag 2 asks for a property or field; ToUpper is neither, yet the expected result is that
		// of calling the parameterless method.
		Assert.Equal("ABC", Invoke("abc", 2, "ToUpper"));
	}

	[Fact]
	public void PropertyIsSetThenRead()
	{
		StringBuilder builder = new StringBuilder("abcdef");

		// Setting Length to 3 truncates the builder's content from abcdef to abc.
		Invoke(builder, 4, "Length", 3);
		Assert.Equal(3, Invoke(builder, 2, "Length"));
		Assert.Equal("abc", builder.ToString());
	}

	[Fact]
	public void StaticMethodIsCalledOnItsType()
	{
		IntPtr[] args = { Host.Variant(3), Host.Variant(8) };
		short flags = 1;

		// The static target is the IUnknown that GetIUnknownFromType gives for a GCHandle of
		// typeof(Math); Max(3, 8) gives 8.
		m_vee2Net.InvokeStaticMember(m_vee2Net.GetIUnknownFromType(GCHandle.ToIntPtr(GCHandle.Alloc(typeof(Math)))), ref flags, "Max", args, 2, 0, ref m_result, ref m_typeName);
		Assert.Equal(8, Marshal.GetObjectForNativeVariant(m_result));
	}

	[Fact]
	public void ByRefParameterComesBackInItsVariant()
	{
		IntPtr[] args = { Host.Variant("42"), Host.Variant(0) };
		short flags = 1;

		// With numOutArgs 1, every input VARIANT is rewritten after the call, so the out parameter
		// of int.TryParse("42", out 0) comes back in args[1] as 42.
		m_vee2Net.InvokeStaticMember(Marshal.GetIUnknownForObject(typeof(int)), ref flags, "TryParse", args, 2, 1, ref m_result, ref m_typeName);
		Assert.Equal(true, Marshal.GetObjectForNativeVariant(m_result));
		Assert.Equal(42, Marshal.GetObjectForNativeVariant(args[1]));
	}

	[Fact]
	public void ObjectResultComesBackAsAReferenceWithItsTypeName()
	{
		StringBuilder builder = new StringBuilder();

		// Append returns the builder itself, which comes back as an object reference; its
		// assembly-qualified name lands in m_typeName, and Type.GetType resolves that name back to
		// StringBuilder.
		Assert.Same(builder, Invoke(builder, 1, "Append", "x"));
		Assert.Equal(typeof(StringBuilder), Type.GetType(m_typeName));
	}

	[Fact]
	public void UnknownMemberFails()
	{
		// ThrowsAny also accepts subclasses such as MissingMethodException.
		Assert.ThrowsAny<MissingMemberException>(() => Invoke("text", 1, "NoSuchMethod"));
	}
}
