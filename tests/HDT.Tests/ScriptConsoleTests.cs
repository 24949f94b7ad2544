/*
 * Tests the Script Console by calling the form's private key handlers through reflection. Each
 * line is typed one character at a time, and messages are pumped until the console shows its
 * prompt again. Other tests work below the form on ScriptConsoleController, which holds command
 * history and runs script files, and on ScriptEngine, which reports Perl errors as SEException.
 * Register callbacks are checked both against the target and with no host attached. The working
 * directory is saved per test instance and restored in Dispose.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LANLETRA.HDT.Features.ScriptConsole;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Xunit;

namespace HDT.Tests
{
	/// <summary>The Script Console: typed Perl, scripts, history, register callbacks, the program's own Perl.</summary>
	[Collection("Target")]
	public class ScriptConsoleTests : IDisposable
	{
		// Every engine moves the process to the startup folder; put it back for the other tests.
		readonly string cwd = Directory.GetCurrentDirectory();
		/// <summary>
		/// xUnit creates an instance per test and disposes it afterwards, so the directory is
		/// restored after every test.
		/// </summary>
		public void Dispose() { Directory.SetCurrentDirectory(cwd); }

		/// <summary>
		/// Searches depth-first through nested controls and returns null when no match of type T is
		/// found.
		/// </summary>
		static T Find<T>(Control root, string name) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				if (c is T && c.Name == name) return (T)c;
				T inner = Find<T>(c, name);
				if (inner != null) return inner;
			}
			return null;
		}

		static void Handler(FrmScript f, string name, EventArgs e)
		{
			// The handler is called with the tbScript box as sender.
			typeof(FrmScript).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { Find<RichTextBox>(f, "tbScript"), e });
		}

		// Types a line into the console as the keyboard does, presses Enter and waits for the prompt.
		static string Enter(FrmScript f, string line)
		{
			RichTextBox tb = Find<RichTextBox>(f, "tbScript");
			int start = tb.TextLength;
			foreach (char c in line)
			{
				// Each character is appended before its KeyPress runs, as typing would leave it in
				// the box.
				tb.AppendText(c.ToString());
				Handler(f, "tbScript_KeyPress", new KeyPressEventArgs(c));
			}
			Handler(f, "tbScript_KeyPress", new KeyPressEventArgs('\r'));
			DateTime end = DateTime.Now.AddSeconds(20);
			// Pumps messages while the box is read-only or not yet ending in the prompt. It stops
			// after 20 seconds and returns whatever text has arrived by then.
			do { Application.DoEvents(); Thread.Sleep(5); }
			while ((tb.ReadOnly || !tb.Text.EndsWith(">")) && DateTime.Now < end);
			return tb.Text.Substring(start);
		}

		static FrmScript OpenConsole()
		{
			FrmScript f = new FrmScript("Script Console", new ScriptConsoleController());
			f.Show();
			return f;
		}

		[Fact]
		public void TypedPerlRunsPrintsAndIsRecordedInHistory()
		{
			using (FrmScript f = OpenConsole())
			{
				RichTextBox tb = Find<RichTextBox>(f, "tbScript"), history = Find<RichTextBox>(f, "tbHistory");
				// Evaluating 6*7 prints "42" on its own line. The history stores the line with a
				// closing ";" added.
				Assert.Contains("\n42\n", Enter(f, "print 6*7, \"\\n\""));
				Assert.Equal("print 6*7, \"\\n\";", history.Text);

				// Up brings the last command back after the prompt; Escape clears the line again.
				Handler(f, "tbScript_KeyDown", new KeyEventArgs(Keys.Up));
				Assert.EndsWith("\n>print 6*7, \"\\n\"", tb.Text);
				Handler(f, "tbScript_KeyDown", new KeyEventArgs(Keys.Escape));
				Assert.EndsWith("\n>", tb.Text);

				// A failing statement shows Perl's message and is not recorded; nor is anything while recording is off.
				Assert.Contains("boom at", Enter(f, "die \"boom\""));
				Assert.Contains("Recording Mode is Off", Enter(f, "stoprec"));
				Enter(f, "print 1");
				Enter(f, "startrec");
				Enter(f, "print 2");
				// History entries are joined with no separator. "print 1", typed while recording
				// was off, is missing, and so are the stoprec and startrec commands.
				Assert.Equal("print 6*7, \"\\n\";print 2;", history.Text);
			}
		}

		[Fact]
		public void PrintedConsoleHoldsItsLines()
		{
			using (FrmScript f = OpenConsole())
			{
				Enter(f, "print 6*7, 'x' x 300");
				HDTPrintDocument doc = (HDTPrintDocument)f.GetPrintDocument();
				PreviewPrintController pages = new PreviewPrintController();
				doc.PrintController = pages;
				doc.Print();
				Assert.Single(pages.GetPreviewPageInfo());
				// The print has no newline, so "42" and the 300 x's share one output line,
				// followed by the fresh prompt. All three rows fit on one page.
				Assert.Equal(new[] { ">print 6*7, 'x' x 300", "42" + new string('x', 300), ">" }, Enumerable.Range(1, doc.m_printGrid.RowCount).Select(r => doc.m_printGrid[r, 1].Text));
			}
		}

		[Fact]
		public void ScriptsLoadListRunAndConsoleSaves()
		{
			// A GUID suffix gives each run its own folder, which the finally block deletes.
			string dir = Path.Combine(Path.GetTempPath(), "HdtScripts_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string script = Path.Combine(dir, "Count_Up.pl");
			File.WriteAllText(script, "print join(',', 1..3), \"\\n\";\n");
			try
			{
				using (FrmScript f = OpenConsole())
				{
					Assert.Contains("Error: No File Loaded", Enter(f, "list"));
					// File names keep their case: the file system here tells "Count_Up" from "count_up".
					Assert.Contains("Loaded " + script, Enter(f, "load " + script));
					Assert.Contains("print join(',', 1..3)", Enter(f, "list"));
					Assert.Contains("1,2,3\n", Enter(f, "run"));
					Assert.Contains("Error: File does not exist.", Enter(f, "run " + Path.Combine(dir, "Missing.pl")));

					string console = Path.Combine(dir, "Console.TXT"), history = Path.Combine(dir, "History.pl");
					Assert.Contains("Saved to " + console, Enter(f, "save " + console));
					Assert.Contains("1,2,3", File.ReadAllText(console));
					Enter(f, "savehistory " + history);
					Assert.Contains("print join(',', 1..3)", File.ReadAllText(history));
					// Saving into a folder that does not exist reports an error in the console.
					Assert.Contains("Error: Could not save to", Enter(f, "save " + Path.Combine(dir, "no", "such.txt")));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void RegistersAreReadAndWrittenByNameThroughTheConsole()
		{
			Register rcx = Platform.Current[0, 0].RegisterArray.RegByID("10000000001");
			using (FrmScript f = OpenConsole())
			{
				// write_register prints 0 on success. High word 0x1 and low word 0x23456789
				// combine to 0x123456789, read back from the register on core [0, 0].
				Assert.Contains("\n0\n", Enter(f, "print hdtPerl::write_register('rCX', 1, 0x1, 0x23456789), \"\\n\""));
				rcx.ReadTarget();
				Assert.Equal(0x123456789ul, rcx.Value);
				Assert.Contains("1:23456789", Enter(f, "hdtPerl::read_register 'rCX', 1, \\$h, \\$l; printf \"%x:%08x\\n\", $h, $l"));
				// An unknown name is answered too, so the script goes on.
				Assert.Contains("done", Enter(f, "hdtPerl::read_register 'NoSuchReg', 1, \\$h, \\$l; print \"done\\n\""));
			}
		}

		[Fact]
		public void PerlThatTheProgramWritesRunsAgainstTheTarget()
		{
			Core core = Platform.Current[0, 0];
			Register rdx = core.RegisterArray.RegByID("10000000002");
			new MemoryAccess(core, 0x320000ul, 0ul).WriteTarget(new byte[] { 0x78, 0x56, 0x34, 0x12 });
			MemoryAccess mem = new MemoryAccess(core, 0x320000ul, 0ul);
			// The four bytes are read into the memory object before its Perl refresh code is
			// taken.
			mem.ReadTarget(4);
			string file = Path.GetTempFileName();
			File.WriteAllText(file, rdx.GetPerlCodeWrite("00000000CAFEF00D") + mem.GetPerlCodeRefresh() + "printf \"%x\\n\", $$Val_offset0;\n");
			try
			{
				string output = "";
				new ScriptConsoleController().ExecuteScriptFile(file, (s, e) => output += e.output, null);
				rdx.ReadTarget();
				Assert.Equal(0xCAFEF00Dul, rdx.Value);
				// The bytes 78 56 34 12 are read as the little-endian value 0x12345678.
				Assert.Contains("12345678", output);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void EngineReportsErrorsFeedsInputAndAnswersCallbacksWithoutHost()
		{
			using (ScriptEngine se = new ScriptEngine())
			{
				ScriptOutputArgs last = null;
				// The output delegate still receives the failure, flagged as an error, before the
				// exception is thrown.
				SEException x = Assert.Throws<SEException>(() => se.ExecuteScriptCommand("die 'boom';", (s, e) => last = e, null));
				Assert.Contains("boom", x.Message);
				Assert.True(last.error);
				Assert.Contains("Can't open script file", Assert.Throws<SEException>(() => se.ExecuteScriptFile("/no/such/file.pl", null, null)).Message);

				string got = "";
				se.ExecuteScriptCommand("my $l = <STDIN>; print \"got $l\";", (s, e) => got += e.output, (s, e) => e.input = "abc");
				// The input "abc" reaches Perl with a newline, since "got $l" itself has none.
				Assert.Equal("got abc\n", got);

				// With no output delegate the output is returned, and register requests get 1 without the host.
				Assert.Equal("1", se.ExecuteScriptCommand("print hdtPerl::read_register('rAX', 1, \\$h, \\$l);", null, null));
				// Classes other than GPR, SR and MSR are refused before the host is asked.
				string r = "";
				se.ExecuteScriptCommand("print hdtPerl::read_register('rAX', 4, \\$h, \\$l);", (s, e) => r += e.output, null);
				Assert.Equal("1", r);
			}
		}

		[Fact]
		public void DctInitLooksThePlatformUpInTheDataStore()
		{
			// Platforms are matched exactly, case included; an unknown one stops before anything is written.
			Assert.False(new DCTInit().DoDCTInit("simulator"));
		}

		[Fact]
		public void HistoryWrapsKeepsFiftyAndCompletesByPrefix()
		{
			ScriptConsoleController c = new ScriptConsoleController();
			Assert.Equal("", c.getPreviousCommand());
			// Adding 52 commands keeps the last 50, cmd2 to cmd51.
			for (int i = 0; i < 52; i++) c.addCommandString("cmd" + i);
			Assert.Equal("cmd51", c.getPreviousCommand());
			// Moving forward from the newest wraps round to the oldest kept command, cmd2.
			Assert.Equal("cmd2", c.getNextCommand());
			// Completion returns only what follows the prefix in the newest match: "cmd51" gives
			// "51", and "read x" gives "ad x" for "re".
			Assert.Equal("51", c.findCommandString("cmd"));
			c.addCommandString("read x");
			Assert.Equal("ad x", c.findCommandString("re"));
			Assert.Equal("", c.findCommandString("zz"));
		}
	}
}
