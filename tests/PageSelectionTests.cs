/*
 * Drives the Page Selection dialog (DeletePage) on the UI thread against PDFs from App.MakePdf,
 * whose page N holds the text "Page N". Open builds the dialog tied to the main window and types
 * the paths, Confirm picks a mode and a range and runs the OK handler, and AssertOutput reads the
 * result back and checks that the main window now shows it. Message boxes land in App.Messages,
 * which Open clears, so each check sees only the messages of the latest dialog; password prompts
 * are answered from App.PasswordAnswer.
 */
using System.IO;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using TalveLio;
using Xunit;

public class PageSelectionTests
{
	static string Text(string key)
	{
		// The expected texts come from the program's own resources for the thread's UI culture, so
		// the assertions follow the resource file.
		return new System.Resources.ResourceManager("TalveLio.MyResource", typeof(Form1).Assembly).GetString(key);
	}

	// Page Selection as Toolbox > Page Selection opens it, with the output path typed in
	static DeletePage Open(string input, string output)
	{
		App.Messages.Clear();
		DeletePage dlg = new DeletePage();
		// The main window is handed over as form2Result; AssertOutput later expects the output to
		// be on view there.
		dlg.form2Result = App.Main;
		dlg.textBoxSrcPath.Text = input;
		// The output path is typed after Show, so anything the dialog puts in that box while
		// loading is replaced.
		dlg.Show();
		((TextBox)App.Field(dlg, "textBoxDstPath")).Text = output;
		return dlg;
	}

	static void Confirm(DeletePage dlg, string radioButton, string rangeBox, string range)
	{
		((RadioButton)App.Field(dlg, radioButton)).Checked = true;
		((TextBox)App.Field(dlg, rangeBox)).Text = range;
		// The OK handler is invoked by reflection with a null sender and empty EventArgs instead
		// of clicking the button.
		App.Call(dlg, "buttonOK_Click");
	}

	// The pages' own texts of the output, and that the main window shows it
	static void AssertOutput(string output, string password, params int[] pages)
	{
		// A null password opens the output without one; otherwise the password is passed as ASCII
		// bytes.
		PdfReader reader = new PdfReader(output, password == null ? null : System.Text.Encoding.ASCII.GetBytes(password));
		Assert.Equal(pages.Length, reader.NumberOfPages);
		for (int i = 0; i < pages.Length; i++)
		{
			// The paragraph text is written as a PDF string, so page N's content holds (Page N);
			// for pages 1, 3 the second output page must hold (Page 3).
			Assert.Contains("(Page " + pages[i] + ")", System.Text.Encoding.ASCII.GetString(reader.GetPageContent(i + 1)));
		}
		reader.Close();
		// The viewer shows a temp copy; with its slashes turned into backslashes GetOrigFileName
		// maps it back to the output path.
		string shown = App.Viewer(App.Main).Split('\r')[0];
		Assert.Equal(output, App.Main.GetOrigFileName(shown.Replace('/', '\\')));
	}

	[Fact]
	public void DeleteARangeKeepsTheOtherPagesAndShowsTheOutput()
	{
		string input = App.MakePdf("five.pdf", 5), output = App.TempPath("five-deleted.pdf");
		// Deleting 2 and 4-5 of five pages leaves pages 1 and 3.
		App.Run(() => Confirm(Open(input, output), "radioButtonDelete", "textBoxDeleteRange", "2,4-5"));
		AssertOutput(output, null, 1, 3);
	}

	[Fact]
	public void SelectARangeKeepsThosePagesAndShowsTheOutput()
	{
		string input = App.MakePdf("five.pdf", 5), output = App.TempPath("five-selected.pdf");
		App.Run(() => Confirm(Open(input, output), "radioButtonSelect", "textBoxSelectRange", "2-3"));
		AssertOutput(output, null, 2, 3);
	}

	[Fact]
	public void PreviewShowsTheTypedPageOfTheInput()
	{
		string input = App.MakePdf("five.pdf", 5);
		App.Run(() =>
		{
			DeletePage dlg = Open(input, "");
			dlg.preview.Checked = true;
			TextBox pageNo = (TextBox)App.Field(dlg, "textBoxPreviewPageNo");
			pageNo.Text = "3";
			Assert.Equal(input + "\r\nPage 3", App.Viewer(dlg));
			// Page 9 is past the five pages and x is not a number: each gives one message, and
			// page 3 stays on view.
			pageNo.Text = "9";
			pageNo.Text = "x";
			Assert.Equal(new[] { Text("MsgPageRange"), Text("MsgNumberNeed") }, App.Messages.ToArray());
			Assert.Equal(input + "\r\nPage 3", App.Viewer(dlg));
			dlg.Close();
		});
	}

	[Fact]
	public void ConfirmRefusesEmptyRangesPagesOutOfRangeAndTheInputAsOutput()
	{
		string input = App.MakePdf("five.pdf", 5), output = App.TempPath("five-refused.pdf");
		// Non-PDF content at the output path shows afterwards whether any refusal overwrote it.
		File.WriteAllText(output, "kept");
		App.Run(() =>
		{
			// replacing the output is confirmed each time, and a refusal keeps it
			Confirm(Open(input, output), "radioButtonDelete", "textBoxDeleteRange", "");
			// Each case first asks to replace the existing output, then gives its own error; the
			// input used as output is refused before any replace question.
			Assert.Equal(new[] { Text("ReplaceDest"), Text("MsgPageDelete") }, App.Messages.ToArray());
			Confirm(Open(input, output), "radioButtonSelect", "textBoxSelectRange", "");
			Assert.Equal(Text("MsgPageSelect"), App.Messages[1]);
			Confirm(Open(input, output), "radioButtonDelete", "textBoxDeleteRange", "7");
			Assert.Equal(Text("MsgOutRange"), App.Messages[1]);
			Confirm(Open(input, input), "radioButtonDelete", "textBoxDeleteRange", "1");
			Assert.Equal(new[] { Text("MsgDeplicate") }, App.Messages.ToArray());
		});
		Assert.Equal("kept", File.ReadAllText(output));
	}

	[Fact]
	public void ActionMarksListedPagesAndRangesAndRefusesOthers()
	{
		App.Run(() =>
		{
			DeletePage dlg = Open("", "");
			// The result has one slot per page plus slot 0, which stays null: for "1" and "3-4" of
			// five pages, slots 1, 3 and 4 are Y.
			Assert.Equal(new string[] { null, "Y", null, "Y", "Y", null }, dlg.Action(new[] { "1", "3-4" }, 5));
			// A range past the last page gives MsgOutRange; a non-number and a range missing
			// either end give MsgInvalidPage; each returns null.
			Assert.Null(dlg.Action(new[] { "4-6" }, 5));
			Assert.Null(dlg.Action(new[] { "a" }, 5));
			Assert.Null(dlg.Action(new[] { "3-" }, 5));
			Assert.Null(dlg.Action(new[] { "-3" }, 5));
			Assert.Equal(new[] { Text("MsgOutRange"), Text("MsgInvalidPage"), Text("MsgInvalidPage"), Text("MsgInvalidPage") }, App.Messages.ToArray());
			dlg.Close();
		});
	}

	[Fact]
	public void APdfThatNeedsAPasswordToOpenIsAskedForItAndConverted()
	{
		string input = App.MakePdf("locked.pdf", 3, "user", "owner"), output = App.TempPath("locked-2.pdf");
		// A wrong password gives only the RequirePass message and writes no output.
		App.PasswordAnswer = "wrong";
		App.Run(() => Confirm(Open(input, output), "radioButtonDelete", "textBoxDeleteRange", "2"));
		Assert.Equal(new[] { Text("RequirePass") }, App.Messages.ToArray());
		Assert.False(File.Exists(output));
		// the user password: pdftk decrypts the file for the output
		App.PasswordAnswer = "user";
		App.Run(() => Confirm(Open(input, output), "radioButtonDelete", "textBoxDeleteRange", "2"));
		AssertOutput(output, null, 1, 3);
		App.PasswordAnswer = "owner";
		App.Run(() => Confirm(Open(input, output), "radioButtonDelete", "textBoxDeleteRange", "2"));
		// The owner password is accepted as well, and the output is read back with it.
		AssertOutput(output, "owner", 1, 3);
	}

	[Fact]
	public void APdfWithOnlyAnOwnerPasswordIsDecryptedByPdftkAndConverted()
	{
		// With only an owner password a wrong answer is not caught at the prompt; it ends in
		// MsgFailConvert and no output.
		string input = App.MakePdf("owner-only.pdf", 3, null, "owner"), output = App.TempPath("owner-only-2.pdf");
		App.PasswordAnswer = "wrong";
		App.Run(() => Confirm(Open(input, output), "radioButtonSelect", "textBoxSelectRange", "3"));
		Assert.Equal(new[] { Text("MsgFailConvert") }, App.Messages.ToArray());
		Assert.False(File.Exists(output));
		App.PasswordAnswer = "owner";
		App.Run(() => Confirm(Open(input, output), "radioButtonSelect", "textBoxSelectRange", "3"));
		AssertOutput(output, null, 3);
	}
}
