/*
 * Drives the add-in end to end. Each test builds a host with Program.CreateHost on the sample
 * repository, loads the add-in from the .AddIn file in the output folder, runs its command, and
 * then works the ListView in the Form that the tool window stub creates. Console output is
 * captured per test, because the host's File.OpenFile and the diff replacement both write there.
 * Dispose puts the console back and disposes the forms that are left, so the next test finds
 * Application.OpenForms empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Example;
using Xunit;

namespace Tests
{
	// The add-in loaded by the example host on the sample repository, used through its window.
	public class AddInTests : IDisposable
	{
		private const string CommandName = "BranchedHistory.Connect.BranchedHistory";
		private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		/// <summary>
		/// Four folders above the test output folder, so moving the output folder changes where the
		/// repository and the workspace are found.
		/// </summary>
		private static readonly string ExampleFolder = Path.GetFullPath(Path.Combine(Bin, "../../../../example"));
		private static readonly string WorkspaceFolder = Path.Combine(ExampleFolder, "workspace");
		private StringWriter m_output = new StringWriter();
		/// <summary>
		/// Field initializers run before the constructor's SetOut, so this holds the writer from
		/// before the test.
		/// </summary>
		private TextWriter m_console = Console.Out;

		public AddInTests()
		{
			Console.SetOut(m_output);
		}

		public void Dispose()
		{
			Console.SetOut(m_console);
			// Always takes the first form, because disposing a form takes it out of the
			// collection.
			while (Application.OpenForms.Count > 0)
			{
				Application.OpenForms[0].Dispose();
			}
		}

		private static DTE2 Connect(out AddIn addIn, params string[] serverPaths)
		{
			DTE2 dte = Program.CreateHost(Path.Combine(ExampleFolder, "sample-repository.txt"), WorkspaceFolder, serverPaths);
			addIn = Program.LoadAddIn(dte, Path.Combine(Bin, "BranchedHistory.AddIn"));
			return dte;
		}

		private static ListView ShowHistory(string serverPath)
		{
			AddIn addIn;
			Connect(out addIn, serverPath).ExecuteCommand(CommandName, "");
			// The Form's only control is the tool window's control, and the list is expected to be
			// that control's first child.
			return (ListView)Application.OpenForms[0].Controls[0].Controls[0];
		}

		private static List<string> Rows(ListView list)
		{
			List<string> rows = new List<string>();
			foreach (ListViewItem item in list.Items)
			{
				// Columns 0, 1 and 5, e.g. "23 edit $/Proj/Dev/Hello.cs", or "1 label Release-1.0"
				// for a label row.
				rows.Add(item.SubItems[0].Text + " " + item.SubItems[1].Text + " " + item.SubItems[5].Text);
			}
			return rows;
		}

		// Selects the rows of these changesets (or label ids) only.
		private static void Select(ListView list, params string[] ids)
		{
			foreach (ListViewItem item in list.Items)
			{
				// Rows that are not listed are deselected, so no selection carries over from an
				// earlier step.
				item.Selected = Array.IndexOf(ids, item.SubItems[0].Text) >= 0;
			}
		}

		[Fact]
		public void BranchHistory_ShowsTheRootAndEveryBranchInOneWindow()
		{
			AddIn addIn;
			Connect(out addIn, "$/Proj/Dev/Hello.cs", "$/Proj/Main/Hello.cs").ExecuteCommand(CommandName, "");
			// With two items selected, the command is not enabled, so ExecuteCommand never calls
			// Exec and no window opens.
			Assert.Empty(Application.OpenForms);

			// A branch whose source was destroyed ends the walk back to the root instead of repeating it.
			string repository = Path.GetTempFileName();
			// $/Proj/Gone/Hello.cs is never added, so $/Proj/Old/Hello.cs keeps no branch source
			// and becomes the root.
			File.WriteAllLines(repository, new string[] {
				"changeset 3 carol 2026-01-02T10:00 Branch from a destroyed folder", "branch $/Proj/Old/Hello.cs $/Proj/Gone/Hello.cs",
				"changeset 6 carol 2026-01-04T10:00 Branch Old to New", "branch $/Proj/New/Hello.cs $/Proj/Old/Hello.cs" });
			List<string> rows = null;
			// The command runs on its own thread so that an endless walk fails the Join after 10
			// seconds, and as a background thread it does not keep the process alive.
			Thread command = new Thread(delegate()
			{
				DTE2 host = Program.CreateHost(repository, WorkspaceFolder, new string[] { "$/Proj/New/Hello.cs" });
				Program.LoadAddIn(host, Path.Combine(Bin, "BranchedHistory.AddIn"));
				host.ExecuteCommand(CommandName, "");
				rows = Rows((ListView)Application.OpenForms[0].Controls[0].Controls[0]);
				Application.OpenForms[0].Dispose();
			});
			command.IsBackground = true;
			command.Start();
			Assert.True(command.Join(10000));
			Assert.Equal(new string[] { "6 branch $/Proj/New/Hello.cs", "3 branch $/Proj/Old/Hello.cs" }, rows);

			DTE2 dte = Connect(out addIn, "$/Proj/Feature/Hello.cs");
			vsCommandStatus status = 0;
			object commandText = null;
			((IDTCommandTarget)addIn.Object).QueryStatus(CommandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
			Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, status);
			// Commands2 throws on a second registration of a name, so a second OnConnection in the
			// same host passes only if the add-in tolerates it.
			Program.LoadAddIn(dte, Path.Combine(Bin, "BranchedHistory.AddIn"));

			dte.ExecuteCommand(CommandName, "");
			dte.ExecuteCommand(CommandName, "");
			// Running the command twice still leaves a single window.
			Form window = Assert.Single(Application.OpenForms.Cast<Form>());
			Assert.Equal("Branch History - $/Proj/Feature/Hello.cs", window.Text);
			// The whole tree from the Main root is listed, grouped as Dev, Feature, Main with
			// changesets rising within each, including Feature's delete at 60, and the label row
			// last.
			Assert.Equal(new string[] {
				"12 branch $/Proj/Dev/Hello.cs", "23 edit $/Proj/Dev/Hello.cs",
				"31 branch $/Proj/Feature/Hello.cs", "47 edit $/Proj/Feature/Hello.cs", "60 delete $/Proj/Feature/Hello.cs",
				"5 add $/Proj/Main/Hello.cs", "9 edit $/Proj/Main/Hello.cs", "52 edit $/Proj/Main/Hello.cs",
				"1 label Release-1.0" }, Rows((ListView)window.Controls[0].Controls[0]));
		}
	

		[Fact]
		public void ColumnClick_SortsChangesetsAsNumbersAndReversesOnTheSecondClick()
		{
			ListView list = ShowHistory("$/Proj/Dev/Hello.cs");
			// OnColumnClick is protected, so it is invoked through reflection to act as a header
			// click.
			MethodInfo onColumnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic);
			// In numeric order, 9 comes before 12; as text, "12" would come before "5" and "9".
			string[] ascending = { "1", "5", "9", "12", "23", "31", "47", "52", "60" };

			onColumnClick.Invoke(list, new object[] { new ColumnClickEventArgs(0) });
			Assert.Equal(ascending, list.Items.Cast<ListViewItem>().Select(item => item.Text));
			onColumnClick.Invoke(list, new object[] { new ColumnClickEventArgs(0) });
			Assert.Equal(ascending.Reverse(), list.Items.Cast<ListViewItem>().Select(item => item.Text));
		}

		[Fact]
		public void View_DownloadsTheVersionUnderAFreeNameAndOpensIt()
		{
			string temp = Path.Combine(Path.GetTempPath(), "ViewTest" + Guid.NewGuid().ToString("N"));
			// A new folder as TEMP, so the download names start free and can be predicted.
			Environment.SetEnvironmentVariable("TEMP", temp);
			ListView list = ShowHistory("$/Proj/Dev/Hello.cs");
			Select(list, "23");

			list.ContextMenuStrip.Items[0].PerformClick();
			list.ContextMenuStrip.Items[0].PerformClick();
			string first = Path.Combine(temp, "TFSTemp", "Hello;23.cs");
			// The second download finds Hello;23.cs taken and is written as Hello;2300.cs.
			string second = Path.Combine(temp, "TFSTemp", "Hello;2300.cs");
			Assert.Contains("WriteLine(\"Hello, world\")", File.ReadAllText(first));
			Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
			// The host prints File.OpenFile with its path instead of opening the file, so each
			// open shows up here.
			Assert.Equal("File.OpenFile " + first + Environment.NewLine + "File.OpenFile " + second + Environment.NewLine, m_output.ToString());
		}

		[Fact]
		public void Compare_DiffsTwoVersionsOrOneAgainstTheLocalFile()
		{
			ListView list = ShowHistory("$/Proj/Dev/Hello.cs");
			Select(list, "9", "52");
			list.ContextMenuStrip.Items[1].PerformClick();
			// diff -u prints each side's --label value, the path with ";C" and the changeset, as
			// its ---/+++ header.
			Assert.Contains("--- $/Proj/Main/Hello.cs;C9", m_output.ToString());
			Assert.Contains("+++ $/Proj/Main/Hello.cs;C52", m_output.ToString());
			Assert.Contains("+    static void Main() { System.Console.WriteLine(\"Hello\"); System.Console.WriteLine(\"Goodbye\"); }", m_output.ToString());

			// Cleared so that the next checks see only the second diff.
			m_output.GetStringBuilder().Clear();
			Select(list, "23");
			list.ContextMenuStrip.Items[1].PerformClick();
			Assert.Contains("--- $/Proj/Dev/Hello.cs;C23", m_output.ToString());
			// With one row selected, the other side is the workspace's local copy.
			Assert.Contains("+++ " + Path.Combine(WorkspaceFolder, "Proj", "Dev", "Hello.cs"), m_output.ToString());
			Assert.Contains("+    static void Main() { System.Console.WriteLine(\"Hello, local world\"); }", m_output.ToString());
		}

		[Fact]
		public void Menu_EnablesViewForOneFileAndCompareForOneOrTwo()
		{
			ListView list = ShowHistory("$/Proj/Dev/Hello.cs");
			ContextMenuStrip menu = list.ContextMenuStrip;
			string[][] selections = { new string[] { "1" }, new string[] { "60" }, new string[] { "52" }, new string[] { "9", "52" }, new string[] { "9", "52", "60" } };
			List<string> states = new List<string>();
			foreach (string[] selection in selections)
			{
				Select(list, selection);
				menu.Show(list, 0, 0);
				states.Add(menu.Items[0].Enabled + " " + menu.Items[1].Enabled);
				menu.Close();
			}
			// A label row and a delete enable neither item, one file version enables both, two
			// versions enable only Compare, and three enable neither.
			Assert.Equal(new string[] { "False False", "False False", "True True", "False True", "False False" }, states);
		}
	}
}
