// The program as Main starts it, run on its own UI thread for the tests, and the answers
// a person would give to the dialogs and message boxes it shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using TalveLio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class App
{
	/// <summary>
	/// Texts of the message boxes closed by AnswerDialogs, in the order they appeared; tests clear
	/// it themselves.
	/// </summary>
	public static List<string> Messages = new List<string>();
	/// <summary>
	/// Typed into every Password dialog that appears, until a test changes it.
	/// </summary>
	public static string PasswordAnswer;
	/// <summary>
	/// Taken once: a dialog still open on a later tick gets null and is cancelled.
	/// </summary>
	public static string SaveAsAnswer;
	static Form1 main;
	const string GhostscriptKey = "Software\\GPL Ghostscript\\8.56";

	// The main window, started on first use as Main starts it
	public static Form1 Main
	{
		get
		{
			// The lock keeps two threads from each starting a UI thread.
			lock (Messages)
			{
				if (main == null) Start();
				return main;
			}
		}
	}

	static void Start()
	{
		// The program runs pdftk and reads the templates beside a registered Ghostscript, else beside
		// the running exe, which here is the test host: register the tests' folder for the run
		Microsoft.Win32.Registry.LocalMachine.CreateSubKey(GhostscriptKey).SetValue("GS_DLL",
			Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "gsdll32.dll"));
		// then end as Form1.Main does, so that the test host's exit does not wait on the server thread
		AppDomain.CurrentDomain.ProcessExit += (s, e) =>
		{
			Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(GhostscriptKey);
			Environment.Exit(0);
		};
		// Main waits until Load has run, so the form has a handle that Invoke can use.
		ManualResetEvent ready = new ManualResetEvent(false);
		Thread ui = new Thread(() =>
		{
			Form1 form = new Form1();
			form.Load += (s, e) =>
			{
				// Modal dialogs run their own message loop on this thread and the timer keeps
				// ticking there, so open dialogs are answered every 100 ms.
				System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();
				answerer.Interval = 100;
				answerer.Tick += (s2, e2) => AnswerDialogs();
				answerer.Start();
				main = form;
				ready.Set();
			};
			Application.Run(form);
		});
		// The ActiveX viewer and the common dialogs need a single-threaded apartment.
		ui.SetApartmentState(ApartmentState.STA);
		ui.IsBackground = true;
		ui.Start();
		ready.WaitOne();
	}

	// Runs the action on the program's UI thread
	public static void Run(Action action)
	{
		Exception error = null;
		// The exception is caught on the UI thread and rethrown here wrapped, so the test fails on
		// its own thread.
		Main.Invoke((MethodInvoker)delegate { try { action(); } catch (Exception e) { error = e; } });
		if (error != null) throw new Exception("on the UI thread", error);
	}

	// Keeps the UI thread's messages flowing until done() or 30 seconds
	public static void Pump(Func<bool> done)
	{
		DateTime end = DateTime.Now.AddSeconds(30);
		while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
		Assert.True(done(), "timed out");
	}

	public static object Field(object o, string name)
	{
		FieldInfo field = null;
		// Walks up the base types to reach private fields of a base class; a name that no type has
		// ends at object's null base with a NullReferenceException.
		for (Type type = o.GetType(); field == null; type = type.BaseType)
		{
			field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
		}
		return field.GetValue(o);
	}

	public static void Call(object o, string name)
	{
		// Fits only handlers that take (object, EventArgs); the sender passed is null.
		o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, EventArgs.Empty });
	}

	public static void Click(object form, string menuItem)
	{
		((MenuItem)Field(form, menuItem)).PerformClick();
	}

	public static string Viewer(Form form)
	{
		return ((Control)Field(form, "axAcroPDF1")).Text;
	}

	static void AnswerDialogs()
	{
		// Copied first, since closing a form changes Application.OpenForms while it is being
		// walked.
		foreach (Form f in new List<Form>(GetOpenForms()))
		{
			string type = f.GetType().FullName;
			if (type.EndsWith("MessageBoxForm"))
			{
				Messages.Add((string)Field(f, "msgbox_text"));
				f.Close();
			}
			else if (f is Password)
			{
				((TextBox)Field(f, "textBoxPass")).Text = PasswordAnswer;
				((Button)Field(f, "buttonOK")).PerformClick();
			}
			else if (type.EndsWith("CommonDialog+DialogForm"))
			{
				// the server shows its Save As dialog on its own thread
				object dialog = Field(f, "owner");
				string answer = SaveAsAnswer;
				SaveAsAnswer = null;
				f.BeginInvoke((MethodInvoker)delegate
				{
					((ComboBox)Field(dialog, "fileNameComboBox")).Text = answer ?? "";
					((Button)Field(dialog, answer == null ? "cancelButton" : "openSaveButton")).PerformClick();
				});
			}
		}
	}

	static IEnumerable<Form> GetOpenForms()
	{
		foreach (Form f in Application.OpenForms) if (f.Visible) yield return f;
	}

	// Another PDF viewer registered in Reader's place while the action runs, as its installer would
	public static void WithAnotherViewer(Action action)
	{
		Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("AcroExch.Document.7\\shell\\open\\command", true);
		object reader = key.GetValue("");
		// The open verb no longer names AcroRd32.exe, so the program falls back to the read verb.
		key.SetValue("", "\"/usr/bin/xdg-open\" \"%1\"");
		try
		{
			action();
		}
		finally
		{
			// Restored even when the action throws, since the key is machine-wide.
			key.SetValue("", reader);
			key.Close();
		}
	}

	public static string TempPath(string name)
	{
		string dir = Path.Combine(Path.GetTempPath(), "talvelio-tests");
		Directory.CreateDirectory(dir);
		string path = Path.Combine(dir, name);
		// Each test starts without the file; Delete does nothing when the file is absent.
		File.Delete(path);
		return path;
	}

	// A PDF of the given pages, each saying "Page N"; with a password when owner is set
	public static string MakePdf(string name, int pages, string user = null, string owner = null)
	{
		string path = TempPath(name);
		Document doc = new Document();
		PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(path, FileMode.Create));
		// Encrypted only when owner is set; a null user password lets the file open without one,
		// and printing stays allowed.
		if (owner != null) writer.SetEncryption(PdfWriter.STRENGTH128BITS, user, owner, PdfWriter.AllowPrinting);
		doc.Open();
		for (int i = 1; i <= pages; i++)
		{
			if (i > 1) doc.NewPage();
			doc.Add(new Paragraph("Page " + i));
		}
		doc.Close();
		return path;
	}

	// A one-page form with the text fields Name and City
	public static string MakeForm(string name)
	{
		string path = TempPath(name);
		Document doc = new Document();
		PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(path, FileMode.Create));
		doc.Open();
		doc.Add(new Paragraph("Form"));
		string[] fields = { "Name", "City" };
		for (int i = 0; i < fields.Length; i++)
		{
			// Each field sits 40 points below the one before: Name at y 700 to 720, City at 660 to
			// 680.
			writer.AddAnnotation(new TextField(writer, new Rectangle(100, 700 - 40 * i, 300, 720 - 40 * i), fields[i]).GetTextField());
		}
		doc.Close();
		return path;
	}
}
