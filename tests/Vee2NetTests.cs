/*
 * Drives Vee2Net as a host would, passing types and results as IUnknown pointers and arguments as
 * variants. One test creates an object from an assembly name, a type name and an argument list,
 * and the other checks which CLR types host values can be converted to and how the conversion
 * works.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Agilent.VEE.Utils;
using Xunit;

public class Vee2NetTests
{
	Vee2Net m_vee2Net = new Vee2Net(new Managed2Vee(), typeof(Managed2Vee).Assembly.Location);

	object Convert(object value, Type type)
	{
		// The target type goes out as an IUnknown and the value as a variant, and the converted
		// result comes back as an IUnknown.
		return Marshal.GetObjectForIUnknown(m_vee2Net.ConvertToClrType(Marshal.GetIUnknownForObject(type), Host.Variant(value)));
	}

	[Fact]
	public void HostCreatesAnObject()
	{
		IntPtr builder = m_vee2Net.CreateInstance("mscorlib", "System.Text.StringBuilder", new IntPtr[] { Host.Variant("start") }, 1);

		Assert.Equal("start", Marshal.GetObjectForIUnknown(builder).ToString());
	}

	[Fact]
	public void HostValuesConvertToClrTypes()
	{
		Assert.Equal(1, m_vee2Net.IsConvertToClrTypeSupported(Marshal.GetIUnknownForObject(typeof(DateTime))));
		// Arrays and Guid are reported as unsupported targets, though array values still convert
		// when the element type is given.
		Assert.Equal(0, m_vee2Net.IsConvertToClrTypeSupported(Marshal.GetIUnknownForObject(typeof(int[]))));
		Assert.Equal(0, m_vee2Net.IsConvertToClrTypeSupported(Marshal.GetIUnknownForObject(typeof(Guid))));
		// 3.7 becomes 4, so the conversion rounds rather than truncates.
		Assert.Equal((short)4, Convert(3.7, typeof(short)));
		// 172800 maps to tick 0 and each unit above it adds 10,000,000 ticks, so 172801 gives
		// 10,000,000.
		Assert.Equal(new DateTime(10000000), Convert(172801.0, typeof(DateTime)));
		// With int as the target, a 2×3 double array converts element by element and keeps its
		// shape.
		Assert.Equal(new int[,] { { 1, 2, 3 }, { 4, 5, 6 } }, Convert(new double[,] { { 1, 2, 3 }, { 4, 5, 6 } }, typeof(int)));
		Assert.Equal(new DateTime[] { new DateTime(0), new DateTime(20000000) }, Convert(new double[] { 172800, 172802 }, typeof(DateTime)));
	}
}
