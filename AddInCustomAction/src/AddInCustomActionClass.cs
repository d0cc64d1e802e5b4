using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace AddInCustomAction
{
	[RunInstaller(true)]
	public class AddInCustomActionClass : Installer
	{
		private System.ComponentModel.IContainer components = null;

		public AddInCustomActionClass()
		{
			InitializeComponent();
		}

		// custom handler of the Installer.Install, called in the 'Install' phase
		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
			
		    // This must match the namespace of the .AddIn file, or both lookups below find
		    // nothing.
		    const string xmlNamespace = "http://schemas.microsoft.com/AutomationExtensibility";
		    // custom parameters passed into the custom action
		    string addinDir = Context.Parameters["addinDir"];
		    // The setup passes the install folder under the key targetDir.
		    string targetDir = Context.Parameters["targetDir"];
		    string allUsers = Context.Parameters["allUsers"];
		    // Only the exact value "1" selects the shared all-users folder; anything else,
		    // including a missing parameter, keeps addinDir. Rollback and Uninstall repeat this
		    // choice to find the same file.
		    if (allUsers == "1")
		    {
		        addinDir = Path.Combine(Environment.GetEnvironmentVariable("AllUsersProfile"), @"Application Data\Microsoft\MSEnvShared\Addins");
		    }
		    
		    // output directory for the add-in
		    DirectoryInfo directoryInfo = new DirectoryInfo(addinDir);
		    if (!directoryInfo.Exists)
		    {
		        directoryInfo.Create();
		    }

		    string addinFilename = Path.Combine(addinDir, "BranchedHistory.AddIn");
		    string sourceAddinFilename = Path.Combine(targetDir, "BranchedHistory.AddIn");
		    string assemblyFilename = Path.Combine(targetDir, "BranchedHistory.dll");
		    File.Copy(sourceAddinFilename, addinFilename, true);

		    XmlDocument xmlDocument = new XmlDocument();
		    // With no resolver, Load does not fetch external DTDs or entities that the file
		    // references.
		    xmlDocument.XmlResolver = null;
		    xmlDocument.Load(addinFilename);
		    XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
		    xmlNamespaceManager.AddNamespace("ext", xmlNamespace);

            // The Assembly element is pointed at the installed library's absolute path. If the
            // element is missing, it is left unchanged without error.
            XmlNode xmlNode = xmlDocument.SelectSingleNode(@"ext:Extensibility/ext:Addin/ext:Assembly", xmlNamespaceManager);
            if (xmlNode != null)
            {
                xmlNode.InnerText = assemblyFilename;
            }
            xmlNode = xmlDocument.SelectSingleNode(@"ext:Extensibility/ext:ToolsOptionsPage/ext:Category/ext:SubCategory/ext:Assembly", xmlNamespaceManager);
            if (xmlNode != null)
            {
                xmlNode.InnerText = assemblyFilename;
            }
            
            xmlDocument.Save(addinFilename);
        }

		// custom handler of the Installer.Rollback, called in the 'Rollback' phase
		// rollback the changes that were made in Install
		public override void Rollback(IDictionary savedState)
		{
			base.Rollback(savedState);

			// Errors are swallowed so that a missing folder or a locked file does not abort the
			// rollback.
			try
			{
				// custom parameters passed into the custom action
				string addinDir = Context.Parameters["addinDir"];
				string allUsers = Context.Parameters["allUsers"];
				if (allUsers == "1")
				{
					addinDir = Path.Combine(Environment.GetEnvironmentVariable("AllUsersProfile"), @"Application Data\Microsoft\MSEnvShared\Addins");
				}
				
				string addinFilename = Path.Combine(addinDir, "BranchedHistory.AddIn");

				if (File.Exists(addinFilename))
				{
					File.Delete(addinFilename);
				}
			}
			catch 
			{
			}
		}

		// custom handler of the Installer.Uninstall, called in the 'Uninstall' phase
		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);

			try
			{
				string addinDir = Context.Parameters["addinDir"];
				string allUsers = Context.Parameters["allUsers"];
				if (allUsers == "1")
				{
					addinDir = Path.Combine(Environment.GetEnvironmentVariable("AllUsersProfile"), @"Application Data\Microsoft\MSEnvShared\Addins");
				}

				string addinFilename = Path.Combine(addinDir, "BranchedHistory.AddIn");

				if (File.Exists(addinFilename))
				{
					File.Delete(addinFilename);
				}
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Installer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
