/*
 * Tests run Program.Main with install, uninstall and rollback arguments and check the
 * BranchedHistory.AddIn file it writes. The file goes to the given add-in folder, or under
 * AllUsersProfile when all users are chosen. Its Assembly element must name BranchedHistory.dll in
 * the target directory. Parallel runs are turned off, which keeps one test's process-wide
 * AllUsersProfile change from reaching the other.
 */
using System;
using System.IO;
using System.Xml;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Install, Uninstall and Rollback: the custom action run by the example, as the Windows Installer runs it.
	public class InstallTests
	{
		/// <summary>
		/// Each test instance gets its own unique temp folder, so add-in files from one test never
		/// show up in another.
		/// </summary>
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "AddInTests" + Guid.NewGuid().ToString("N"));
		private readonly string m_targetDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

		private string AddInFile
		{
			get{ return Path.Combine(m_folder, "BranchedHistory.AddIn"); }
		}

		private static string AssemblyOf(string addInFile)
		{
			XmlDocument document = new XmlDocument();
			document.Load(addInFile);
			// Takes the text of the first Assembly element; a file without one makes the indexer
			// return null and the test fail.
			return document.GetElementsByTagName("Assembly")[0].InnerText;
		}

		[Fact]
		public void Install_CopiesTheAddInPerUserOrForAllUsers()
		{
			Assert.Equal(0, Program.Main(new string[] { "install", "/addinDir=" + m_folder, "/targetDir=" + m_targetDir }));
			Assert.Equal(Path.Combine(m_targetDir, "BranchedHistory.dll"), AssemblyOf(AddInFile));

			string allUsersProfile = Path.Combine(m_folder, "AllUsers");
			Environment.SetEnvironmentVariable("AllUsersProfile", allUsersProfile);
			// With /allUsers=1 the given add-in folder should go unused; the check after the next
			// one confirms it was never created.
			Assert.Equal(0, Program.Main(new string[] { "install", "/addinDir=" + Path.Combine(m_folder, "unused"), "/targetDir=" + m_targetDir, "/allUsers=1" }));
			Assert.Equal(Path.Combine(m_targetDir, "BranchedHistory.dll"), AssemblyOf(Path.Combine(allUsersProfile, @"Application Data\Microsoft\MSEnvShared\Addins\BranchedHistory.AddIn")));
			Assert.False(Directory.Exists(Path.Combine(m_folder, "unused")));
		}

		[Fact]
		public void UninstallAndRollback_DeleteTheAddIn()
		{
			// Uninstalling when no add-in file exists must still succeed.
			Assert.Equal(0, Program.Main(new string[] { "uninstall", "/addinDir=" + m_folder }));

			foreach (string phase in new string[] { "uninstall", "rollback" })
			{
				Program.Main(new string[] { "install", "/addinDir=" + m_folder, "/targetDir=" + m_targetDir });
				Assert.True(File.Exists(AddInFile));
				Assert.Equal(0, Program.Main(new string[] { phase, "/addinDir=" + m_folder }));
				Assert.False(File.Exists(AddInFile));
			}

			// An install that fails after the copy is rolled back.
			string brokenTargetDir = Path.Combine(m_folder, "broken");
			Directory.CreateDirectory(brokenTargetDir);
			// The unterminated tag makes this .AddIn malformed XML, so the install fails with exit
			// code 1.
			File.WriteAllText(Path.Combine(brokenTargetDir, "BranchedHistory.AddIn"), "<Extensibility");
			Assert.Equal(1, Program.Main(new string[] { "install", "/addinDir=" + m_folder, "/targetDir=" + brokenTargetDir }));
			Assert.False(File.Exists(AddInFile));
		}
	}
}
