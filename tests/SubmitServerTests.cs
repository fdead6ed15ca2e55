using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Xunit;

public class SubmitServerTests
{
	/// <summary>
	/// Latin-1 maps each byte to one char, so the posted body, its Content-Length and the files
	/// read back match byte for byte.
	/// </summary>
	static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

	// Opens the form and answers the temp copy's path, which Adobe Reader names in a submission
	static string Open(string form)
	{
		string shown = null;
		App.Run(() =>
		{
			App.Main.LoadPDFFile(form);
			shown = App.Viewer(App.Main).Split('\r')[0];
		});
		return shown;
	}

	static void Option(string menuItem)
	{
		App.Run(() => App.Click(App.Main, menuItem));
	}

	// Posts the data as Adobe Reader does, answers Save As with saveAs (null: Cancel), and keeps the
	// main window running until the server has answered by closing the connection
	static void Submit(string data, string saveAs)
	{
		App.SaveAsAnswer = saveAs;
		// The post runs on a separate thread while the UI thread pumps messages in Pump, which
		// lets the dialog-answering timer run; Pump waits until this thread has ended.
		Thread reader = new Thread(() =>
		{
			using (TcpClient client = new TcpClient("127.0.0.1", 50000))
			{
				byte[] body = Latin1.GetBytes(data);
				byte[] head = Latin1.GetBytes("POST / HTTP/1.1\r\nHost: 127.0.0.1:50000\r\nContent-Length: " + body.Length + "\r\n\r\n");
				NetworkStream ns = client.GetStream();
				ns.Write(head, 0, head.Length);
				ns.Write(body, 0, body.Length);
				try
				{
					// Blocks until the server sends or closes; the read's end marks the submission
					// as handled.
					ns.ReadByte();
				}
				catch (IOException)
				{
					// the server closes with the XFDF's last '>' unread
				}
			}
		});
		reader.Start();
		App.Run(() => App.Pump(() => !reader.IsAlive));
	}

	static string Fdf(string tmp)
	{
		// The temp copy is named twice, as /F and /UF; the saved FDF is expected with /F set to
		// the original and /UF dropped.
		return "%FDF-1.2\n1 0 obj\n<< /FDF << /Fields [<< /T (Name) /V (Ada) >> << /T (City) /V (Tallinn) >>] /F(" + tmp
			+ ") /UF(" + tmp + ") >> >>\nendobj\ntrailer\n<< /Root 1 0 R >>\n%%EOF";
	}

	static string Xfdf(string tmp, string city)
	{
		return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<xfdf xmlns=\"http://ns.adobe.com/xfdf/\" xml:space=\"preserve\"><f href=\"" + tmp
			+ "\"/><fields><field name=\"Name\"><value>Ada</value></field><field name=\"City\"><value>" + city + "</value></field></fields></xfdf>";
	}

	[Fact]
	public void AnFdfSubmissionIsSavedWithTheOriginalsPathAndWithoutUFAndMailed()
	{
		string form = App.MakeForm("form.pdf"), saved = App.TempPath("form.fdf");
		string tmp = Open(form);
		Option("menuFDF");
		Option("menuEmail");
		TextWriter stdout = Console.Out;
		StringWriter mail = new StringWriter();
		Console.SetOut(mail);
		try
		{
			Submit(Fdf(tmp), saved);
		}
		finally
		{
			Console.SetOut(stdout);
			Option("menuEmail");
		}
		// Dropping /UF leaves two spaces: /F(tmp) /UF(tmp) >> becomes /F(original)  >>.
		Assert.Equal("%FDF-1.2\n1 0 obj\n<< /FDF << /Fields [<< /T (Name) /V (Ada) >> << /T (City) /V (Tallinn) >>] /F(" + form
			+ ")  >> >>\nendobj\ntrailer\n<< /Root 1 0 R >>\n%%EOF", File.ReadAllText(saved, Latin1));
		Assert.Equal("File: \"" + saved + "\" successfully saved", ((Control)App.Field(App.Main, "statusBar1")).Text);
		Assert.Contains("MAPI: new mail with attachment " + saved, mail.ToString());
	}

	[Fact]
	public void WithAnotherViewerRegisteredAnFdfIsSavedWithoutAPreview()
	{
		string form = App.MakeForm("form.pdf"), saved = App.TempPath("other-viewer.fdf");
		string tmp = Open(form);
		Option("menuFDF");
		// With another program registered as the PDF open command, the FDF is still saved and
		// reported in the status bar.
		App.WithAnotherViewer(() => Submit(Fdf(tmp), saved));
		Assert.Equal("File: \"" + saved + "\" successfully saved", ((Control)App.Field(App.Main, "statusBar1")).Text);
	}

	[Fact]
	public void SubmissionsThatCannotBeReadAreReportedAndTheServerTakesTheNext()
	{
		string form = App.MakeForm("form.pdf"), saved = App.TempPath("next.fdf");
		string tmp = Open(form);
		App.Messages.Clear();
		// an XFDF without its XML declaration, to fill the form; an FDF that names no temp copy
		Option("menuPDF");
		string xfdf = Xfdf(tmp, "Tallinn");
		// Cutting up to the first newline removes the XML declaration; the server reports an
		// ArgumentOutOfRangeException and keeps serving.
		Submit(xfdf.Substring(xfdf.IndexOf('\n') + 1), null);
		Option("menuFDF");
		// An FDF naming the original instead of a temp copy gets "Invalid File Name."; the third
		// submission shows the server still answers and saves.
		Submit(Fdf(form), null);
		Submit(Fdf(tmp), saved);
		Assert.True(File.Exists(saved));
		Assert.Equal(2, App.Messages.Count);
		Assert.StartsWith("System.ArgumentOutOfRangeException", App.Messages[0]);
		Assert.Equal("Invalid File Name.", App.Messages[1]);
	}

	[Fact]
	public void AnXfdfSubmissionIsSavedAsXfdfAndOffBecomesZeroForConvertedForms()
	{
		// With the _ConvertFormButton suffix the saved XFDF is expected to point at the name
		// without it and to hold 0 where Off was posted.
		string form = App.MakeForm("poll_ConvertFormButton.pdf"), saved = App.TempPath("poll.xfdf");
		string tmp = Open(form);
		Option("menuXFDF");
		Submit(Xfdf(tmp, "Off"), saved);
		Assert.Equal(Xfdf(form.Replace("_ConvertFormButton", ""), "0"), File.ReadAllText(saved, Latin1));
	}

	static AcroFields Fill(string menuItem, string saved)
	{
		string form = App.MakeForm("form.pdf");
		Option(menuItem);
		Submit(Xfdf(Open(form), "Tallinn"), saved);
		PdfReader reader = new PdfReader(saved);
		// The filled PDF is expected to carry a trial notice in page 1's content.
		Assert.Contains("(This form is filled by the trial version of LorlaDex Form Filler", Latin1.GetString(reader.GetPageContent(1)));
		string shown = null;
		App.Run(() => shown = App.Viewer(App.Main).Split('\r')[0]);
		// The main window now shows the saved PDF.
		Assert.Equal(saved, App.Main.GetOrigFileName(shown.Replace('/', '\\')));
		return reader.AcroFields;
	}

	[Fact]
	public void AsPdfTheOriginalFormIsFilledWithTheValuesAndShown()
	{
		AcroFields fields = Fill("menuPDF", App.TempPath("filled.pdf"));
		Assert.Equal("Ada", fields.GetField("Name"));
		Assert.Equal("Tallinn", fields.GetField("City"));
	}

	[Fact]
	public void AsFlattenedPdfTheValuesBecomePartOfThePage()
	{
		AcroFields fields = Fill("menuFlatten", App.TempPath("flat.pdf"));
		// Flattening leaves no fields in the form.
		Assert.Empty(fields.Fields);
	}

	[Fact]
	public void CancelWritesNothingAndTheServerTakesTheNextSubmissionWhichDebugShows()
	{
		string form = App.MakeForm("form.pdf"), saved = App.TempPath("later.fdf");
		string tmp = Open(form);
		Option("menuFDF");
		Option("menuDebug");
		try
		{
			// A null answer cancels Save As and writes nothing; the next submission on the same
			// server is still saved.
			Submit(Fdf(tmp), null);
			Assert.False(File.Exists(saved));
			Submit(Fdf(tmp), saved);
			Assert.True(File.Exists(saved));
		}
		finally
		{
			Option("menuDebug");
		}
		string debug = ((TextBox)App.Field(App.Field(App.Main, "debugForm"), "textBoxMessage")).Text;
		// The log has a wait before the last POST and ends with the last body and another wait, so
		// the server went back to listening after the save.
		int data = debug.LastIndexOf("POST / HTTP/1.1");
		Assert.True(debug.LastIndexOf("Waiting for connection...\r\n", data) >= 0);
		Assert.EndsWith(Fdf(tmp) + "Waiting for connection...\r\n", debug);
	}
}
