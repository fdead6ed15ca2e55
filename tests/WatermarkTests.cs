/*
 * Runs the Watermark dialog with its DRAFT template over PDFs whose page N says "Page N", then
 * reads each output page's content stream to see where the template's XObject is drawn. bWatermark
 * true is expected to stamp the template over the page text and false to place it under it. The
 * last test feeds failing inputs and checks the message each one gives.
 */
using System.IO;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using TalveLio;
using Xunit;

public class WatermarkTests
{
	// The Watermark dialog as the Toolbox opens it, DRAFT chosen in its tree, Apply pressed
	static Watermark Apply(bool bWatermark, string input, string output)
	{
		Watermark dlg = new Watermark();
		dlg.PDFFileName = input;
		dlg.iLanguage = 1;
		dlg.bWatermark = bWatermark;
		dlg.Show();
		TreeNode root = ((TreeView)App.Field(dlg, "treeViewWatermark")).Nodes[0];
		// The tree's root holds two templates; selecting DRAFT loads en-US\DRAFT.pdf into the
		// dialog's viewer.
		Assert.Equal(2, root.Nodes.Count);
		foreach (TreeNode node in root.Nodes)
		{
			if (node.Text == "DRAFT") node.TreeView.SelectedNode = node;
		}
		Assert.EndsWith("en-US\\DRAFT.pdf", App.Viewer(dlg).Split('\r')[0]);
		((TextBox)App.Field(dlg, "textBoxOutputFile")).Text = output;
		App.Call(dlg, "buttonApply_Click");
		return dlg;
	}

	// Where DRAFT is drawn on each page: -1 under the page's own text, 1 over it
	static int[] TemplatePlaces(string output)
	{
		PdfReader reader = new PdfReader(output);
		int[] places = new int[reader.NumberOfPages];
		for (int i = 1; i <= reader.NumberOfPages; i++)
		{
			string content = Encoding.ASCII.GetString(reader.GetPageContent(i));
			PdfDictionary xobjects = reader.GetPageN(i).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
			foreach (PdfName name in xobjects.Keys)
			{
				PrStream template = (PrStream)PdfReader.GetPdfObject(xobjects.Get(name));
				Assert.Contains("(DRAFT)", Encoding.ASCII.GetString(PdfReader.GetStreamBytes(template)));
				// CompareTo on the two offsets gives -1 when the Do comes before the page text, so
				// it is painted under it, and 1 when after; Do at 40 and (Page 1) at 12 gives 1.
				// With several XObjects the last one's result is kept.
				places[i - 1] = content.IndexOf(name + " Do").CompareTo(content.IndexOf("(Page " + i + ")"));
			}
		}
		reader.Close();
		return places;
	}

	[Fact]
	public void WatermarkStampsTheTemplateOverEveryPage()
	{
		string input = App.MakePdf("three.pdf", 3), output = App.TempPath("three-watermark.pdf");
		App.Run(() => Apply(true, input, output));
		Assert.Equal(new[] { 1, 1, 1 }, TemplatePlaces(output));
	}

	[Fact]
	public void WithAnotherViewerRegisteredTheWatermarkIsStampedWithoutAPreview()
	{
		string input = App.MakePdf("three.pdf", 3), output = App.TempPath("three-other-viewer.pdf");
		// With another viewer registered the dialog is disposed after Apply, yet every page is
		// still stamped.
		App.WithAnotherViewer(() => App.Run(() => Assert.True(Apply(true, input, output).IsDisposed)));
		Assert.Equal(new[] { 1, 1, 1 }, TemplatePlaces(output));
	}

	[Fact]
	public void BackgroundPutsTheTemplateUnderEveryPage()
	{
		string input = App.MakePdf("three.pdf", 3), output = App.TempPath("three-background.pdf");
		App.Run(() => Apply(false, input, output));
		Assert.Equal(new[] { -1, -1, -1 }, TemplatePlaces(output));
	}

	[Fact]
	public void ApplyAsksForTheInputAndTheOutputAndReportsWhatPdftkCannotStamp()
	{
		string input = App.MakePdf("three.pdf", 3), locked = App.MakePdf("locked.pdf", 3, "user", "owner");
		string output = App.TempPath("locked-watermark.pdf");
		App.Messages.Clear();
		App.Run(() =>
		{
			// One failing case per Apply: no input, no output, an input that does not exist, and
			// an input with a user password, which gives the conversion message and leaves no
			// output file.
			Apply(true, "", "x.pdf").Close();
			Apply(true, input, "").Close();
			Apply(true, App.TempPath("missing.pdf"), "x.pdf").Close();
			Apply(true, locked, output).Close();
		});
		Assert.Equal(new[] { "Please give the input file.", "Please give the output file.", "The input file does not exist.",
			"The file could not be converted." }, App.Messages.ToArray());
		Assert.False(File.Exists(output));
	}
}
