using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// The note box that the host shows in one of its windows: a rich text box whose window is a child
/// of the host window, and which reports its window handle and its text to the host view.
/// </summary>
internal unsafe class DotNetTextBox : RichTextBox
{
	public DotNetTextBox(void* viewId, void* parentHandle, Int32 left, Int32 top, Int32 width, Int32 height, bool showHScrollBar, bool textOnly, bool isModal)
	{
		m_viewId = viewId;
		m_parentHandle = parentHandle;
		m_textOnly = textOnly;
		SetBounds(left, top, width, height);
		ScrollBars = showHScrollBar ? RichTextBoxScrollBars.Both : RichTextBoxScrollBars.Vertical;
	}

	protected override CreateParams CreateParams
	{
		get
		{
			CreateParams createParams = base.CreateParams;
			createParams.Parent = new IntPtr(m_parentHandle);
			createParams.Style |= WS_CHILD;
			return createParams;
		}
	}

	/// <summary>
	/// The window is created again when some properties change, ScrollBars among them, so the host
	/// hears of each new handle.
	/// </summary>
	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		Module.WndHandleCreated(m_viewId, Handle.ToPointer());
	}

	public bool TextOnly
	{
		get
		{
			return m_textOnly;
		}
	}

	public bool IsOldStyle
	{
		set
		{
			m_isOldStyle = value;
		}
		get
		{
			return m_isOldStyle;
		}
	}

	/// <summary>
	/// Hands the content to the host model of the view: the plain text of a text-only box, else
	/// its RTF.
	/// </summary>
	public void UpdateVEEModel()
	{
		IntPtr text = Marshal.StringToHGlobalAnsi(m_textOnly ? Text : Rtf);
		Module.StrDotNet(m_viewId, (sbyte*)text.ToPointer(), (Int32)Module.strlen((sbyte*)text.ToPointer()));
		Marshal.FreeHGlobal(text);
	}

	/// <summary>
	/// Draws the characters from first up to last into rect, in device units, on the host's
	/// device context. The Graphics made for it is kept until FormatRangeDone.
	/// </summary>
	public void FormatRange(tagRECT rect, HDC__* hdc, int first, int last)
	{
		m_formatGraphics = Graphics.FromHdc(new IntPtr(hdc));
		using (Brush brush = new SolidBrush(ForeColor))
		{
			m_formatGraphics.DrawString(Text.Substring(first, last - first), Font, brush, RectangleF.FromLTRB(rect.left, rect.top, rect.right, rect.bottom));
		}
	}

	public void FormatRangeDone()
	{
		if (m_formatGraphics != null)
		{
			m_formatGraphics.Dispose();
			m_formatGraphics = null;
		}
	}

	private const int WS_CHILD = 0x40000000;

	private void* m_viewId;
	private void* m_parentHandle;
	private bool m_textOnly;
	private bool m_isOldStyle;
	private Graphics m_formatGraphics;
}
