/*
 * Checks that the grid made through Module.CreatePropertyGrid is a child of the host form. It
 * reports its handle both through the out parameter and in the view record, and
 * SetDotNetPropGridBounds can move it. CreateProxyClass is expected to return a GCHandle pointer
 * to a VeePropertyProxy.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

public unsafe class PropertyGridTests
{
	[Fact]
	public void GridIsAChildOfTheHostWindowThatTheHostCanMove()
	{
		using (Form host = new Form())
		{
			void* view = Host.NewView();
			void* window;
			void* grid = Module.CreatePropertyGrid(&window, host.Handle.ToPointer(), view, 5, 6, 200, 100);
			DotNetPropertyGrid propertyGrid = Host.Target<DotNetPropertyGrid>(grid);

			Assert.Equal(propertyGrid.Handle, new IntPtr(window));
			Assert.Equal(propertyGrid.Handle, Host.ViewWindow(view));
			Assert.Equal(host.Handle, Host.ParentOf(propertyGrid));
			Module.SetDotNetPropGridBounds(grid, 1, 2, 300, 150);
			Assert.Equal(new Rectangle(1, 2, 300, 150), propertyGrid.Bounds);
			Assert.Equal(new IntPtr(window), new IntPtr(Module.GetDotNetWindowHandle(grid)));
		}
	}

	[Fact]
	public void ProxyWrapsTheCarrier()
	{
		// A fresh view record serves only as the carrier that the proxy wraps.
		Assert.IsType<VeePropertyProxy>(Host.Target<object>(Module.CreateProxyClass(Host.NewView())));
	}
}
