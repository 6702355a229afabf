using System;
using System.Windows.Forms;

/// <summary>
/// The property grid that the host shows in one of its windows; its window is a child of the host
/// window, and the holder view hears of each window handle it gets.
/// </summary>
internal unsafe class DotNetPropertyGrid : PropertyGrid
{
	public DotNetPropertyGrid(void* parentWindowHandle, void* propGridHolderView)
	{
		m_parentWindowHandle = parentWindowHandle;
		m_propGridHolderView = propGridHolderView;
	}

	protected override CreateParams CreateParams
	{
		get
		{
			CreateParams createParams = base.CreateParams;
			createParams.Parent = new IntPtr(m_parentWindowHandle);
			createParams.Style |= WS_CHILD;
			return createParams;
		}
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		Module.WndHandleCreated(m_propGridHolderView, Handle.ToPointer());
	}

	private const int WS_CHILD = 0x40000000;

	private void* m_parentWindowHandle;
	private void* m_propGridHolderView;
}
