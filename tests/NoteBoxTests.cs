/*
 * Tests the note box through Module's exported functions, the way the host calls them. Each test
 * gets a fresh host form and view record and creates a box as a child of that form. It then
 * reaches the managed DotNetTextBox behind the returned GCHandle pointer to check bounds, scroll
 * bars, text, colours, undo state and rendering. Dispose runs after each test and disposes the
 * form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

public unsafe class NoteBoxTests : IDisposable
{
	Form m_host = new Form();
	/// <summary>
	/// A zeroed view record of three pointer slots: window handle, text and text length.
	/// </summary>
	void* m_view = Host.NewView();

	void* NewBox(bool textOnly)
	{
		void* window;
		void* box = Module.GetDotNetTextBox(&window, m_host.Handle.ToPointer(), m_view, 5, 6, 200, 100, false, textOnly, false);
		// The window handle given back through the out parameter must equal the one the box wrote
		// into the view record when it was created.
		Assert.Equal(new IntPtr(window), Host.ViewWindow(m_view));
		return box;
	}

	public void Dispose()
	{
		m_host.Dispose();
	}

	[Fact]
	public void BoxIsAChildOfTheHostWindowThatTheHostCanMove()
	{
		void* box = NewBox(true);
		DotNetTextBox textBox = Host.Target<DotNetTextBox>(box);

		Assert.Equal(m_host.Handle, Host.ParentOf(textBox));
		Assert.Equal(new Rectangle(5, 6, 200, 100), textBox.Bounds);
		// showHScrollBar was passed as false, which gives only a vertical scroll bar.
		Assert.Equal(RichTextBoxScrollBars.Vertical, textBox.ScrollBars);
		Module.SetDotNetTextBoxBounds(box, 1, 2, 30, 40);
		// Changing ScrollBars creates the window again, so the view-record check below confirms
		// the host was told of the new handle.
		Module.ShowDotNetTextBoxHScrollBar(box, true);
		Assert.Equal(new Rectangle(1, 2, 30, 40), textBox.Bounds);
		Assert.Equal(RichTextBoxScrollBars.Both, textBox.ScrollBars);
		Assert.Equal(textBox.Handle, Host.ViewWindow(m_view));
		Assert.Equal(textBox.Handle, new IntPtr(Module.GetDotNetWindowHandle(box)));
		Module.ReleaseDotNetTextBox(box);
	}

	[Fact]
	public void RtfTextShowsAsItsPlainText()
	{
		void* box = NewBox(false);

		Module.SetDotNetWindowText(box, Host.Ansi(@"{\rtf1\ansi Hello {\b world}}"));
		// TrimEnd drops any trailing line end left by loading the RTF, so only the words are
		// compared.
		Assert.Equal("Hello world", Host.Target<DotNetTextBox>(box).Text.TrimEnd());
		Assert.False(Host.Target<DotNetTextBox>(box).IsOldStyle);
	}

	[Fact]
	public void StringIsInsertedIntoAPlainTextBox()
	{
		void* box = NewBox(true);

		Module.SetDotNetWindowText(box, Host.Ansi("note"));
		// The inserted string is expected to land before the existing text, giving "my note".
		Module.InsertDotNetTextBox(box, Host.Ansi("my "));
		Assert.Equal("my note", Host.Target<DotNetTextBox>(box).Text);
	}

	[Fact]
	public void FileIsInsertedAndAMissingFileReportsACaution()
	{
		void* box = NewBox(true);
		string path = Path.GetTempFileName();
		File.WriteAllText(path, "from a file");

		Module.InsertDotNetTextBoxWithFile(box, Host.Ansi(path));
		// The missing file leaves the text as it was and writes a caution naming the path to
		// stderr, which Host.Stderr captures.
		string caution = Host.Stderr(() => Module.InsertDotNetTextBoxWithFile(box, Host.Ansi(path + ".missing")));
		Assert.Equal("from a file", Host.Target<DotNetTextBox>(box).Text);
		Assert.Contains("reportCaution", caution);
		Assert.Contains(".missing", caution);
	}

	[Fact]
	public void ReadOnlyTakesTheColours()
	{
		void* box = NewBox(false);

		// After the read-only flag come the background red, green and blue and then the foreground
		// red, green and blue, as the colour checks below show.
		Module.SetDotNetTextBoxReadonly(box, true, 10, 20, 30, 200, 100, 0);
		DotNetTextBox textBox = Host.Target<DotNetTextBox>(box);
		Assert.True(textBox.ReadOnly);
		Assert.Equal(BorderStyle.None, textBox.BorderStyle);
		Assert.Equal(Color.FromArgb(10, 20, 30), textBox.BackColor);
		Assert.Equal(Color.FromArgb(200, 100, 0), textBox.ForeColor);
	}

	[Fact]
	public void UndoThenRedo()
	{
		void* box = NewBox(true);
		DotNetTextBox textBox = Host.Target<DotNetTextBox>(box);

		Module.InsertDotNetTextBox(box, Host.Ansi("typed"));
		// Can-undo and can-redo are reported as 1 for true.
		Assert.Equal(1, Module.GetDotNetWindowCanUndo(box));
		Module.DotNetWindowUndo(box);
		Assert.Equal("", textBox.Text);
		Assert.Equal(1, Module.GetDotNetWindowCanRedo(box));
		Module.DotNetWindowRedo(box);
		Assert.Equal("typed", textBox.Text);
	}

	[Fact]
	public void ModelReceivesTheText()
	{
		void* box = NewBox(true);

		Module.SetDotNetWindowText(box, Host.Ansi("for the model"));
		Module.DotNetTextBoxUpdateVEEModel(box);
		Assert.Equal("for the model", Host.ViewText(m_view));
		// 13 is the number of characters in "for the model", the length that the box writes into
		// the view record beside the text.
		Assert.Equal(13, Host.ViewTextLength(m_view));
	}

	[Fact]
	public void RenderingDrawsTheTextOnTheDeviceContext()
	{
		void* box = NewBox(true);
		Module.SetDotNetWindowText(box, Host.Ansi("WWWW"));
		Bitmap bitmap = new Bitmap(100, 40);
		tagRECT rect = new tagRECT();
		// The rectangle spans the whole 100 by 40 bitmap, from a zero left and top.
		rect.right = 100;
		rect.bottom = 40;

		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			graphics.Clear(Color.White);
			IntPtr hdc = graphics.GetHdc();
			// The box draws through the raw device context; ReleaseHdc must come before the
			// bitmap's pixels are read.
			Module.RenderDotNetTextBoxToDC(box, hdc.ToPointer(), &rect);
			graphics.ReleaseHdc(hdc);
		}

		bool dark = false;
		for (int x = 0; x < 100; x++)
		{
			for (int y = 0; y < 40; y++)
			{
				// Any pixel darker than brightness 0.5 on the white background counts as drawn
				// text.
				dark |= bitmap.GetPixel(x, y).GetBrightness() < 0.5;
			}
		}
		Assert.True(dark);
	}

	[Fact]
	public void TextConvertsToRtf()
	{
		sbyte* rtf;

		// Only the RTF header and the words are checked; the colour 255, 0, 0 and the other
		// arguments are passed through unchecked.
		Module.ConvertTextToRTF(Host.Ansi("plain words"), null, 255, 0, 0, &rtf);
		string result = new string(rtf);
		Assert.StartsWith(@"{\rtf", result);
		Assert.Contains("plain words", result);
		// The caller owns the returned RTF buffer; sc_free releases it and returns null.
		Assert.True(Module.sc_free(rtf) == null);
	}
}
