/*
 * Checks that loading a PDF shows a byte-identical copy at another path, and that the main window
 * maps that copy's path back to the original while an unknown path gives null.
 */
using System.IO;
using Xunit;

public class MainWindowTests
{
	[Fact]
	public void LoadPDFFileShowsATempCopyThatMapsBackToTheOriginal()
	{
		string original = App.MakePdf("form.pdf", 1);
		App.Run(() =>
		{
			App.Main.LoadPDFFile(original);
			// The viewer's Text is the path, a CR LF and the page, so the part before the CR is
			// the file on view.
			string shown = App.Viewer(App.Main).Split('\r')[0];
			Assert.NotEqual(original, shown);
			Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(shown));
			// the server hands the temp copy's path over in DOS form
			Assert.Equal(original, App.Main.GetOrigFileName("C:" + shown.Replace("/", "\\")));
			Assert.Null(App.Main.GetOrigFileName("C:\\tmp\\unknown.tmp"));
		});
	}
}
