/*
 * Tests that drive the Event Analyzer form, its controller and the Save Text Reports form and
 * dialog against the live platform in `Platform.Current`. Nested subclasses open up the forms'
 * protected members, so a test can fill grids, pick combo entries, run a state or save a file
 * without a user. The tests share the target's registers and its JTAG debug mode, and the `Target`
 * collection keeps them from running in parallel with each other. Each test that writes a file
 * uses a temporary path and deletes it in `finally`.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LANLETRA.HDT.Features.EventsTrigger;
using LANLETRA.HDT.Features.SaveTextReportsFeature;
using LANLETRA.HDT.Functions.Breakpoints;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace HDT.Tests
{
	/// <summary>The Event Analyzer (states of If-Then clauses run on the target, .ead files) and Save Text Reports.</summary>
	[Collection("Target")]
	public class EventAnalyzerTests : IDisposable
	{
		// The analyzer's script engine moves the process to the startup folder; put it back for the other tests.
		readonly string cwd = Directory.GetCurrentDirectory();
		/// <summary>
		/// xUnit creates a new instance for each test and disposes it afterwards. So every test
		/// ends with the working folder restored and all cores back in debug mode, even if it
		/// failed after leaving the target running.
		/// </summary>
		public void Dispose() { Directory.SetCurrentDirectory(cwd); JTagOperation.EnterHDTDebugModeAll(); }

		/// <summary>
		/// Searches depth first through nested controls and returns the first control in pre-order
		/// that has both type `T` and the exact name, or null if none does. A control with the
		/// right name but the wrong type is skipped, but its children are still searched.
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

		/// <summary>
		/// Wraps the analyzer form so tests can reach its protected state grid, run loop, save
		/// routine and row insertion.
		/// </summary>
		class Analyzer : EventsTriggerForm
		{
			public Analyzer() : base("Event Analyzer", new ETController()) { }
			/// <summary>
			/// Returns whatever `RunState` returns; the first test expects -1 when the sequence
			/// ends without jumping to another state.
			/// </summary>
			public int Run() { return RunState(); }
			public void Save(string file) { PerformSave(file, 1); }
			public HDTGridControl States { get { return gridStates; } }
			// As the If button does when its dialog added an expression to the first clause.
			public void AddIfRow() { InsertIfRows("", m_controller.State(0).GetClause(0).EndRow, 1); }
		}

		class ClauseDialog : ClauseDefinitionForm
		{
			public ClauseDialog(Clause clause, ETController controller) : base(clause, controller) { }
			public HDTGridControl Grid(string name) { return Find<HDTGridControl>(this, name); }
			// Chooses a combo entry the way the grid reports a user's choice.
			public void PickIf(int row, int col, string text)
			{
				Grid("gridIf")[row, col].Text = text;
				// Setting the cell text alone does not trigger the selection logic, so the handler
				// is called by hand. The index comes from the cell's choice list and is -1 if the
				// text is not one of its entries.
				gridIf_HandleComboBoxSelection(row, col, text, Grid("gridIf")[row, col].ChoiceList.IndexOf(text), true, null);
			}
			public void PickThen(int row, int col, string text)
			{
				Grid("gridThen")[row, col].Text = text;
				gridThen_HandleComboBoxSelection(row, col, text, Grid("gridThen")[row, col].ChoiceList.IndexOf(text), true, null);
			}
			public void AddThenRow()
			{
				HDTGridControl g = Grid("gridThen");
				// The new row goes after the last one; it must exist before `SetupGridThen`
				// formats it and `SetDefaultThenAction` fills it, both at the new `RowCount`.
				g.Rows.InsertRange(g.RowCount + 1, 1);
				SetupGridThen(g.RowCount);
				SetDefaultThenAction(g.RowCount);
			}
		}

		[Fact]
		public void ClauseDefinedInTheDialogRunsOnTheTarget()
		{
			RegisterList regs = Platform.Current[0, 0].RegisterArray;
			Register rax = regs.RegByID("10000000000"), rbx = regs.RegByID("10000000003");
			// The registers are written to the target first: rAX = 0x1234 makes the clause's
			// condition hold, and rBX starts at 0 so the Write to GPR action can be seen.
			rax.Value = 0x1234; rax.WriteTarget();
			rbx.Value = 0; rbx.WriteTarget();
			using (Analyzer form = new Analyzer())
			{
				form.Show();
				ETController c = form.m_controller;
				Clause clause = c.State(0).GetClause(0);
				using (ClauseDialog dlg = new ClauseDialog(clause, c))
				{
					dlg.Show();
					// The item type is picked before the register, in the order a user would
					// choose them.
					dlg.PickIf(1, 4, "GPR");
					dlg.PickIf(1, 5, "rAX");
					((HDTGridObject)dlg.Grid("gridIf")[1, 8].Tag).Data = "0000000000001234";
					dlg.PickThen(1, 3, "Increment Counter");
					dlg.PickThen(1, 4, "2");
					dlg.AddThenRow();
					dlg.PickThen(2, 3, "Write to GPR");
					dlg.PickThen(2, 4, "rBX");
					((HDTGridObject)dlg.Grid("gridThen")[2, 6].Tag).Data = "000000000000005A";
					// Clicking OK must close the dialog with OK before the clause's If expression
					// can be checked.
					Find<Button>(dlg, "buttonOK").PerformClick();
					Assert.Equal(DialogResult.OK, dlg.DialogResult);
				}
				Assert.Equal("GPR rAX == Constant 0000000000001234 (Node = 0, Core = 0)", clause.GetIfExpressionStr(0));

				// Enable labels the button Disable while the sequence runs; without a Go to State it ends after one pass.
				Find<Button>(form, "buttonEnable").Text = "Disable";
				// The run ends with -1 because no Go to State action was given.
				Assert.Equal(-1, form.Run());
				// The action used counter number 2, which is read at index 1, so it went from 0 to
				// 1.
				Assert.Equal(1, c.CounterValue(1));
				rbx.ReadTarget();
				Assert.Equal(0x5Aul, rbx.Value);
				// The expression keeps the result of its last evaluation, here "T".
				Assert.Equal("T", clause.GetIfExpression(0).Res);
			}
		}

		[Fact]
		public void StateTitleSpansTheRowAndIfIsItsOwnButton()
		{
			using (Analyzer form = new Analyzer())
			{
				HDTGridControl g = form.States;
				// The state title covers columns 1 to 4 of row 1, while the If button in row 2
				// covers no range of its own.
				Assert.Equal(GridRangeInfo.Cells(1, 1, 1, 4), g.CoveredRanges.FindRange(1, 1));
				Assert.Equal("PushButton", g[2, 1].CellType);
				Assert.Equal(GridRangeInfo.Empty, g.CoveredRanges.FindRange(2, 1));
				// The If button covers the rows of all the clause's expressions.
				form.AddIfRow();
				// After a second expression row is added, any cell of the span (here row 3)
				// reports the whole range, rows 2 to 3 of column 1.
				Assert.Equal(GridRangeInfo.Cells(2, 1, 3, 1), g.CoveredRanges.FindRange(3, 1));
			}
		}

		[Fact]
		public void EadFileKeepsStatesCountersAndRegisters()
		{
			string file = Path.GetTempFileName();
			Register rax = Platform.Current[0, 0].RegisterArray.RegByID("10000000000");
			try
			{
				using (Analyzer form = new Analyzer())
				{
					ETController c = form.m_controller;
					IfExpression e = c.State(0).GetClause(0).GetIfExpression(0);
					// Builds the clause rAX != 0 on node 0, core 0, which then goes to state 2.
					e.Node = 0; e.Core = 0; e.LeftItem = "GPR"; e.LeftObj = rax;
					e.Operator = "!="; e.RightItem = "Constant"; e.RightRegAddr = "0";
					ThenAction go = c.State(0).GetClause(0).GetThenAction(0);
					go.Action = "Go to State"; go.ActionRegAddr = "2";
					c.AddState();
					c.SetCounterValue(3, 7);
					form.Save(file);
				}
				using (Analyzer loaded = new Analyzer())
				{
					// Loading only restores the form data; the checks below read it back through
					// the new form's controller.
					loaded.FormData = (FormDataObject)FormUtilities.LoadFormData(file);
					ETController c = loaded.m_controller;
					Assert.Equal(2, c.StateCount);
					Assert.Equal(7, c.CounterValue(3));
					// Registers come back as the live ones of the platform.
					Assert.Same(rax, c.State(0).GetClause(0).GetIfExpression(0).LeftObj);
					// With rAX = 1 the condition rAX != 0 holds, so executing state 0 changes
					// `next` from 1 to 2.
					rax.Value = 1; rax.WriteTarget();
					int next = 1;
					Assert.True(c.State(0).Execute(c, ref next));
					Assert.Equal(2, next);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ClauseFoldsConditionsAndOrdersItsActions()
		{
			ETController c = new ETController();
			State s = new State(true);
			Clause first = s.GetClause(0);
			// Adding FALSE to the clause's first expression makes the pair evaluate as TRUE AND
			// FALSE.
			first.AddIfExpression().LeftItem = "FALSE";
			first.IfLogicOperator = "AND";
			first.GetThenAction(0).Action = "Go to State";
			first.GetThenAction(0).ActionRegAddr = "3";
			first.AddThenAction(new ThenAction { Action = "Increment Counter", ActionRegAddr = "1" });
			first.AddThenAction(new ThenAction { Action = "Go to State", ActionRegAddr = "4" });
			Clause second = s.AddClause(true);
			second.GetThenAction(0).Action = "Go to State";
			second.GetThenAction(0).ActionRegAddr = "2";

			// TRUE AND FALSE fails, so the next clause decides.
			int next = 1;
			Assert.True(s.Execute(c, ref next));
			Assert.Equal(2, next);
			// The first clause's actions did not run, so counter 1 (index 0) stays at 0.
			Assert.Equal(0, c.CounterValue(0));

			// TRUE OR FALSE holds: the counter runs first, then only the first Go to State counts.
			first.IfLogicOperator = "OR";
			next = 1;
			Assert.True(s.Execute(c, ref next));
			// The two Go to State actions name 3 and 4; `next` becomes 3, and the counter, listed
			// between them, still ran.
			Assert.Equal(3, next);
			Assert.Equal(1, c.CounterValue(0));

			// A counter action needs a number; numbers outside 1 to 4 change nothing.
			int n = 0;
			// Decrement Counter with no counter number fails.
			Assert.False(new ThenAction { Action = "Decrement Counter" }.Execute(c, ref n));
			Assert.True(new ThenAction { Action = "Increment Counter", ActionRegAddr = "9" }.Execute(c, ref n));
			// Counter 9 has no slot: the action still reports success, `CounterValue(8)` gives -1,
			// and counter 1 keeps its value of 1.
			Assert.Equal(-1, c.CounterValue(8));
			Assert.Equal(1, c.CounterValue(0));
		}

		[Fact]
		public void ConditionsReadTargetUnderMaskDBRdyAndAuto()
		{
			ETController c = new ETController();
			c.WriteIO(0x80, 8, 0xA5);
			IfExpression io = new IfExpression { LeftItem = "I/O (Byte)", LeftRegAddr = "80", Operator = "==", RightItem = "Constant", RightRegAddr = "5", Mask = 0x0F };
			bool res = false, low = false;
			// With mask 0x0F, 0xA5 & 0x0F = 0x05, which equals the constant 5.
			Assert.True(io.Execute(c, ref res, ref low));
			Assert.True(res);
			io.Mask = 0xFF;
			io.Execute(c, ref res, ref low);
			// With mask 0xFF the full 0xA5 is compared, which is not 5; `Data` still holds the
			// value read, as 8 hex digits.
			Assert.False(res);
			Assert.Equal("000000A5", io.Data);

			// DBRdy high is the state the analyzer's poll saw: true while halted, false once the target runs.
			IfExpression dbrdy = new IfExpression { LeftItem = "DBRdy high", Node = 0, Core = 1 };
			Assert.True(JTagOperation.EnterHDTDebugModeAll() && JTagOperation.IsDBReadyAssertedAll());
			dbrdy.Execute(c, ref res, ref low);
			Assert.True(res);
			Assert.True(c.ExitHDTAll(ExitHDTPreCond.EMPTY));
			Assert.False(JTagOperation.IsDBReadyAssertedAll());
			dbrdy.Execute(c, ref res, ref low);
			Assert.False(res);
			// Puts the cores back in debug mode so later steps and tests find the target halted.
			JTagOperation.EnterHDTDebugModeAll();

			// Auto (one past the last node) is the core of the breakpoint status.
			BreakpointStatus bp = BreakpointController.Current.BPStatus;
			// Node index `NumNodes` stands for Auto and resolves to the core that the breakpoint
			// status names.
			Assert.Same(Platform.Current[bp.Node, bp.Core], c.GetCore(ETController.NumNodes, 0));
			string node = "", core = "";
			// Core `NumCores(0)` is one past node 0's last core and is labelled Auto.
			ETController.GetNodeCoreStr(0, ETController.NumCores(0), ref node, ref core);
			Assert.Equal("0/Auto", node + "/" + core);
		}

		[Fact]
		public void SaveTextReportsWritesTheChosenReports()
		{
			string file = Path.GetTempFileName();
			try
			{
				using (FrmSaveTextReports form = new FrmSaveTextReports("Save Text Reports", new SaveTextReportsController()))
				{
					form.Show();
					Find<CheckBox>(form, "cbRIP").Checked = true;
					Find<CheckBox>(form, "cbGPR").Checked = true;
					Find<CheckBox>(form, "cbGPRCompact").Checked = true;
					Find<CheckBox>(form, "cbPCIValue").Checked = true;
					Find<NumericUpDown>(form, "nudPCIDevice").Value = 0x18;
					Find<ComboBox>(form, "cbPCIValueSize").SelectedItem = "32";
					Find<TextBox>(form, "tbFileName").Text = file;
					// The export runs on the click, inside the using block and so before the form
					// is disposed.
					Find<Button>(form, "buExportReport").PerformClick();
				}
				string text = File.ReadAllText(file);
				Assert.Contains("rIP Register", text);
				Assert.Contains("rAX", text);
				Assert.Contains("General Register (Compact)", text);
				// The PCI value report must put this value at the start of a line.
				Assert.Contains("\n11001022", text);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void WriteToFileActionAddsCompactRowsUnderOneHeader()
		{
			string file = Path.GetTempFileName();
			try
			{
				// The dialog the clause editor opens stores the choices in the action's controller.
				SaveTextReportsController rep = new SaveTextReportsController();
				using (DlgSaveTextReports dlg = new DlgSaveTextReports("Save Text Reports", rep))
				{
					dlg.Show();
					Find<CheckBox>(dlg, "cbGPRCompact").Checked = true;
					Find<TextBox>(dlg, "tbFileName").Text = file;
					Find<Button>(dlg, "buOK").PerformClick();
				}
				// Pressing OK copies the dialog's choices into the controller, so the action below
				// uses this file.
				Assert.Equal(file, rep.FileName);

				ETController c = new ETController();
				ThenAction write = new ThenAction { Action = "Write to File", Node = 0, Core = 0, ActionObj = rep };
				// With this flag set, the first write adds the header, so three writes share a
				// single header.
				c.GPRInitialStart = true;
				for (int i = 0; i < 3; i++)
				{
					int n = 0;
					Assert.True(write.Execute(c, ref n));
				}
				string[] lines = File.ReadAllLines(file);
				// Three writes give six lines: the header at index 0, a line starting with rIP at
				// index 2, and matching lines at indexes 3 and 5.
				Assert.Equal(6, lines.Length);
				Assert.Equal("General Register (Compact)", lines[0]);
				Assert.StartsWith("rIP", lines[2]);
				Assert.Equal(lines[3], lines[5]);

				// A file that cannot be created fails the report.
				rep.FileName = Path.Combine(file, "no", "such.txt");
				Assert.False(rep.WriteTextFile(false, 0, 0));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
