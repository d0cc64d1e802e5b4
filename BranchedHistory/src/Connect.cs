using Extensibility;
using EnvDTE80;
using EnvDTE;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.Reflection;

namespace BranchedHistory
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		DTE2 envDTE_ = null;
		AddIn addIn_  = null;
		Window window_ = null;	
		HistoryControl historyControl_ = null;

		public Connect()
		{		
		}

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			envDTE_ = (DTE2)application;
			addIn_ = (AddIn)addInInst;
			if(connectMode == ext_ConnectMode.ext_cm_UISetup)
			{
				object[] contextGUIDS = new object[] { };
				Commands2 commands = (Commands2)envDTE_.Commands;
				try
				{
					// The command shows the custom bitmap 1 of BranchedHistory.resx, not an Office icon.
					commands.AddNamedCommand2(addIn_, "BranchedHistory", "Branch History", "Shows the history of the item across all its branches", false, 1, ref contextGUIDS,
						(int)vsCommandStatus.vsCommandStatusSupported+(int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
				}
				catch(System.ArgumentException)
				{
					// The command already exists from an earlier setup, so it is kept as it is.
				}
			}
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification that the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref System.Array custom)
		{
		}
		
		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if(commandName == "BranchedHistory.Connect.BranchedHistory")
				{
					// The command is reported as supported and enabled whenever it is asked about,
					// with no check of the current selection.
					status = vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled;
				}
			}
		}

		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// This stays false unless the command name below matches. Other commands are then left
			// to other handlers.
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == "BranchedHistory.Connect.BranchedHistory")
				{
					// Get the version control server
                    VersionControlExt vce = envDTE_.GetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt") as VersionControlExt;
                    VersionControlExplorerExt explorer = vce.Explorer;
                    VersionControlServer vcServer = explorer.Workspace.VersionControlServer;

					// History is only gathered for exactly one selected item. With none or
					// several, the command is still marked handled, but no window is shown.
					if(explorer.SelectedItems.Length == 1)
					{
						List<BaseListItem> historyList = new List<BaseListItem>();
						string serverItem = explorer.SelectedItems[0].SourceServerPath;
						// This walks back through branch sources and rewrites serverItem to the
						// oldest source path found. It returns 0 when no branch source was found.
						int changesetId = GetRootChangesetId(ref serverItem);
						// A nonzero id means a branch origin was found, so history covers the root
						// and every branch below it. Otherwise only the selected item's own
						// history is listed.
						if(changesetId != 0)
						{
							GetBranchHistory(serverItem, changesetId, 0, historyList);
						}
						else
							QueryHistory(explorer.SelectedItems[0], historyList);

						// Labels are queried on serverItem, which by now may be the root source
						// path rather than the selected path.
						QueryLabels(serverItem, historyList);

						// The tool window is created once and then reused on later invocations.
						if(window_ == null && historyControl_ == null)							
							CreateToolWindow(vcServer);		

						// CreateToolWindow2 may fail and leave these fields null; in that case the
						// gathered history is not shown.
						if(window_ != null && historyControl_ != null)
						{							
									historyControl_.Workspace = explorer.Workspace;
									historyControl_.DisplayHistory(historyList);
									window_.Caption = "Branch History - " + 
										(explorer.SelectedItems[0].LocalPath != null ? explorer.SelectedItems[0].LocalPath : explorer.SelectedItems[0].SourceServerPath);
									window_.Visible = true;
						}
					}

					handled = true;
					return;
				}
			}
		}

		private void QueryLabels(string serverItem, List<BaseListItem> historyList)
		{
            VersionControlExt vce = envDTE_.GetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt") as VersionControlExt;
            VersionControlExplorerExt explorer = vce.Explorer;
            VersionControlServer vcServer = explorer.Workspace.VersionControlServer;

			// Labels are matched by scope and item path, with items excluded from the returned
			// labels.
			VersionControlLabel[] labels = vcServer.QueryLabels(null, serverItem, null, false, serverItem, VersionSpec.Latest);

			LabelItem labelItem;
			foreach( VersionControlLabel  label in labels)
			{
				labelItem = new LabelItem(label);
				historyList.Add(labelItem);
			}
		}

		private void CreateToolWindow(VersionControlServer vcServer)
		{
			// Create the window
			object controlObject = null;
			Windows2 toolWins = (Windows2)envDTE_.Windows;
			// The GUID identifies this tool window to the shell, and the class name is the control
			// that is created inside it.
			window_ = toolWins.CreateToolWindow2(addIn_, Assembly.GetCallingAssembly().Location, "BranchedHistory.HistoryControl", "Branch History", "{2911A8E0-90CB-4cfc-9F7F-E062DE7D1AD2}", ref controlObject);

			if(window_ != null)
			{
				window_.SetTabPicture(new System.Drawing.Bitmap(GetType(), "history.bmp").GetHbitmap());
				
				// CreateToolWindow2 returns the hosted control through controlObject.
				historyControl_ = controlObject as HistoryControl;
				historyControl_.Application = envDTE_;
				historyControl_.VersionControlServer = vcServer;
			}

		}

		private int GetRootChangesetId(ref string serverItem)
		{
			// Get the version control server
            VersionControlExt vce = envDTE_.GetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt") as VersionControlExt;
            VersionControlExplorerExt explorer = vce.Explorer;
            VersionControlServer vcServer = explorer.Workspace.VersionControlServer;

			string sourceItem = serverItem;
			VersionSpec versionFrom = VersionSpec.Latest;
			int deletionId = 0;
			int changesetId = 0;
			Change change;
			// Each pass reads the current item's history up to versionFrom. If any change in it is
			// a branch, the walk moves to that branch's source. The loop ends on a pass with no
			// branch change that has a source.
			do
			{
        		IEnumerable history = vcServer.QueryHistory(sourceItem, versionFrom, deletionId, 
					RecursionType.None, null, null, null, Int32.MaxValue, true, false, false);

				change = null;
				foreach (Changeset changeset in history)
				{
					foreach (Change changesetChange in changeset.Changes)
					{
						// If one pass holds several branch changes, the last one handled decides
						// where the walk goes next.
						if((changesetChange.ChangeType & ChangeType.Branch) != 0)
						{
							Item item = changesetChange.Item;
							ItemSpec itemSpec = new ItemSpec(item.ServerItem, RecursionType.None, item.DeletionId);
							ItemSpec[] itemSpecs = {itemSpec};
							ChangesetVersionSpec changeSetVersionSpec = new ChangesetVersionSpec(item.ChangesetId);

							BranchHistoryTreeItem[][] branchHistoryTreeItems = vcServer.GetBranchHistory(itemSpecs, changeSetVersionSpec);

							// Only one ItemSpec is sent, so [0][0] is the tree for that single
							// request.
							BranchHistoryTreeItem branchHistoryTreeItem = branchHistoryTreeItems[0][0].GetRequestedItem();

								Item fromItem =branchHistoryTreeItem.Relative.BranchFromItem;
								if(fromItem != null)
								{
									change = changesetChange;
									sourceItem = fromItem.ServerItem;
									deletionId = fromItem.DeletionId;
									changesetId = fromItem.ChangesetId;
									versionFrom = new ChangesetVersionSpec(fromItem.ChangesetId);
								}
						}
					}
				}
			} while (change != null);
			
			// Callers get the path where the walk stopped, which is the same path when nothing was
			// branched.
			serverItem = sourceItem;
			return changesetId;
		}

		private void GetBranchHistory(string serverItem, int changesetId, int deletionId, List<BaseListItem> historyList)
		{
			// Get the version control server
            VersionControlExt vce = envDTE_.GetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt") as VersionControlExt;
            VersionControlExplorerExt explorer = vce.Explorer;
            VersionControlServer vcServer = explorer.Workspace.VersionControlServer;
			
			// The root's own history is listed first, then each branch descendant follows in
			// depth-first order.
			QueryHistory(serverItem, changesetId, deletionId, historyList);

			ItemSpec itemSpec = new ItemSpec(serverItem, RecursionType.None, deletionId);
			ItemSpec[] itemSpecs = {itemSpec};
			ChangesetVersionSpec changeSetVersionSpec = new ChangesetVersionSpec(changesetId);

			BranchHistoryTreeItem[][] branchHistoryTreeItems = vcServer.GetBranchHistory(itemSpecs, changeSetVersionSpec);

			// Only children are walked here. The root node itself was already queried by path
			// above.
			foreach (BranchHistoryTreeItem branchHistoryTreeItem in branchHistoryTreeItems[0][0].Children )
			{      
				GetBranchHistory(branchHistoryTreeItem, historyList);
			}		
		}

		private void GetBranchHistory(BranchHistoryTreeItem historyTreeItem, List<BaseListItem> historyList)
		{		
			// Get the version control server
            VersionControlExt vce = envDTE_.GetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt") as VersionControlExt;
            VersionControlExplorerExt explorer = vce.Explorer;
            VersionControlServer vcServer = explorer.Workspace.VersionControlServer;

			// A node with no branch target is skipped together with its whole subtree.
			if(historyTreeItem.Relative.BranchToItem == null)
				return;

			QueryHistory(historyTreeItem.Relative.BranchToItem.ServerItem, historyTreeItem.Relative.BranchToItem.ChangesetId, 
					historyTreeItem.Relative.BranchToItem.DeletionId, historyList);

			foreach (BranchHistoryTreeItem child in historyTreeItem.Children )
			{      
				GetBranchHistory(child, historyList);
			}
		}

		private void QueryHistory(string serverItem, int changesetId, int deletionId, List<BaseListItem> historyList)
		{
			// Get the version control server
            VersionControlExt vce = envDTE_.GetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt") as VersionControlExt;
            VersionControlExplorerExt explorer = vce.Explorer;
            VersionControlServer vcServer = explorer.Workspace.VersionControlServer;

			// A changeset id of 0 means latest.
			VersionSpec version = changesetId == 0 ? (VersionSpec)VersionSpec.Latest : 
				new ChangesetVersionSpec(changesetId);

        	IEnumerable history = vcServer.QueryHistory(serverItem, version, deletionId, 
				RecursionType.None, null, null, null, Int32.MaxValue, true, false, false);
			foreach (Changeset changeset in history)
			{
				foreach (Change change in changeset.Changes)
				{
					// One list entry is made per change, so a changeset with several changes on
					// this item yields several rows.
					HistoryItem historyItem = new HistoryItem(changeset, change);
					historyList.Add(historyItem);
				}
			}
		}

		private void QueryHistory(VersionControlExplorerItem explorerItem, List<BaseListItem> historyList)
		{
			QueryHistory(explorerItem.SourceServerPath, 0, 0, historyList);
		}
	}
}
