// The example host: it plays the Windows Installer for the setup's custom action, and Visual Studio
// for the add-in, with the stand-ins and the replacement server of stubs/.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AddInCustomAction;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;

namespace Example
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length >= 5 && args[0] == "run")
			{
				return Run(args);
			}
			if (args.Length >= 2 && (args[0] == "install" || args[0] == "uninstall" || args[0] == "rollback"))
			{
				return RunInstaller(args);
			}
			Console.Error.WriteLine("usage: Example.exe install|uninstall|rollback /addinDir=D [/targetDir=D] [/allUsers=1]");
			Console.Error.WriteLine("       Example.exe run <.AddIn file> <repository file> <workspace folder> <server path>...");
			return 2;
		}

		// The Windows Installer's part: one phase of the custom action, with the /key=value parameters.
		private static int RunInstaller(string[] args)
		{
			AddInCustomActionClass customAction = new AddInCustomActionClass();
			customAction.Context = new InstallContext();
			for (int i = 1; i < args.Length; i++)
			{
				string[] parameter = args[i].TrimStart('/').Split(new char[] { '=' }, 2);
				customAction.Context.Parameters[parameter[0]] = parameter.Length > 1 ? parameter[1] : "";
			}

			Hashtable state = new Hashtable();
			try
			{
				if (args[0] == "install")
				{
					customAction.Install(state);
				}
				else if (args[0] == "uninstall")
				{
					customAction.Uninstall(null);
				}
				else
				{
					customAction.Rollback(state);
				}
			}
			catch (Exception e)
			{
				if (args[0] == "install")
				{
					customAction.Rollback(state);
				}
				Console.Error.WriteLine(args[0] + " failed: " + e.Message);
				return 1;
			}
			return 0;
		}

		// Visual Studio's part: the add-in runs its command on the selection, and its window is shown until it is closed.
		private static int Run(string[] args)
		{
			string[] serverPaths = new string[args.Length - 4];
			Array.Copy(args, 4, serverPaths, 0, serverPaths.Length);
			DTE2 dte = CreateHost(args[2], args[3], serverPaths);
			LoadAddIn(dte, args[1]);
			dte.ExecuteCommand("BranchedHistory.Connect.BranchedHistory", "");
			if (Application.OpenForms.Count == 0)
			{
				Console.WriteLine("No window was shown: Branch History needs exactly one selected item.");
				return 0;
			}
			Application.Run(Application.OpenForms[0]);
			return 0;
		}

		/// <summary>
		/// The host with Source Control Explorer: a workspace that maps "$/" to the folder, and the
		/// selected items. An item has a local path where the folder holds a copy of it.
		/// </summary>
		public static DTE2 CreateHost(string repositoryFile, string workspaceFolder, string[] serverPaths)
		{
			Workspace workspace = new Workspace(new VersionControlServer(repositoryFile), Path.GetFullPath(workspaceFolder));
			VersionControlExplorerItem[] selectedItems = new VersionControlExplorerItem[serverPaths.Length];
			for (int i = 0; i < serverPaths.Length; i++)
			{
				string localPath = workspace.GetLocalItemForServerItem(serverPaths[i]);
				selectedItems[i] = new VersionControlExplorerItem(serverPaths[i], File.Exists(localPath) ? localPath : null);
			}
			DTE2 dte = new DTE2();
			dte.SetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt", new VersionControlExt(new VersionControlExplorerExt(workspace, selectedItems)));
			return dte;
		}

		/// <summary>
		/// Loads the add-in as its .AddIn file names it, and connects it for UI setup. A relative
		/// Assembly is taken from the .AddIn file's folder.
		/// </summary>
		public static AddIn LoadAddIn(DTE2 dte, string addInFile)
		{
			XmlDocument document = new XmlDocument();
			document.Load(addInFile);
			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
			namespaceManager.AddNamespace("ext", "http://schemas.microsoft.com/AutomationExtensibility");
			string assemblyPath = document.SelectSingleNode("ext:Extensibility/ext:Addin/ext:Assembly", namespaceManager).InnerText;
			string className = document.SelectSingleNode("ext:Extensibility/ext:Addin/ext:FullClassName", namespaceManager).InnerText;
			assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addInFile)), assemblyPath);

			object addInObject = Assembly.LoadFrom(assemblyPath).CreateInstance(className);
			AddIn addIn = new AddIn(className, addInObject);
			Array custom = new object[0];
			((IDTExtensibility2)addInObject).OnConnection(dte, ext_ConnectMode.ext_cm_UISetup, addIn, ref custom);
			return addIn;
		}
	}
}
