/*
 * A Windows Forms user control lists version-control history entries (changesets and labels) in a
 * sortable details view and offers View and Compare commands through a context menu. The host sets
 * Application, Workspace and VersionControlServer, then calls DisplayHistory with a list of
 * entries. Each changeset row keeps its HistoryItem in the row's Tag, and the menu handlers read
 * that Tag back from the current selection. When the menu opens, each command is enabled or
 * disabled to match the selection. View downloads the selected file version to a temp folder and
 * opens it through the DTE object; Compare runs a visual diff against a second selected version or
 * against the local workspace file. Header clicks sort the rows through one shared ColumnSorter.
 */
using System;
using System.Windows.Forms;
using System.IO;
using EnvDTE80;

using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.VersionControl.Common;

using System.Collections.Generic;
using System.ComponentModel;

namespace BranchedHistory
{
	public class HistoryControl : UserControl
	{
		/// <summary>
		/// These indexes follow the order in which InitializeComponent adds the columns and the
		/// order of the columns array built in DisplayHistory, so all three must change together.
		/// </summary>
		internal const int ChangesetIdColumn = 0;
		internal const int ChangeColumn = 1;
		internal const int UserColumn = 2;
		internal const int DateColumn = 3;
		internal const int CommentColumn = 4;
		internal const int ServerItemColumn = 5;

		private ColumnSorter columnSorter_;
		private DTE2 envDTE_;
		private List<BaseListItem> historyList_;
		private VersionControlServer versionControlServer_;
		private Workspace workspace_;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView historyListView;
		private System.Windows.Forms.ColumnHeader colChangeset;
		private System.Windows.Forms.ColumnHeader colUser;
		private System.Windows.Forms.ColumnHeader colChange;
		private System.Windows.Forms.ColumnHeader colDate;
		private System.Windows.Forms.ColumnHeader colComment;
		private System.Windows.Forms.ColumnHeader colServerItem;
		private ContextMenuStrip mnuHistory;
		private ToolStripMenuItem mnuHistoryView;
		private ToolStripMenuItem mnuHistoryCompare;

		public HistoryControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Must come after InitializeComponent, because it uses historyListView, which that
			// method creates.
			InitializeComponentEx();
		}

		public DTE2 Application
		{
			set
			{
				envDTE_ = value;
			}
			get
			{
				return envDTE_;
			}
		}

		public Workspace Workspace
		{
			set
			{
				workspace_ = value;
			}
			get
			{
				return workspace_;
			}
		}
		public VersionControlServer VersionControlServer
		{
			set
			{
				versionControlServer_ = value;
			}
			get
			{
				return versionControlServer_;
			}
		}

		/// <summary>
		/// Clears the view and adds one row for each HistoryItem or LabelItem in the list; entries
		/// of any other BaseListItem type produce no row.
		/// </summary>
		public void DisplayHistory( List<BaseListItem> historyList )
		{
			historyListView.Items.Clear();
			historyList_ = historyList;
			foreach ( BaseListItem baseHItem in historyList_ )
			{
				HistoryItem historyItem = baseHItem as HistoryItem;
				if ( null != historyItem )
				{
					string committer = historyItem.Changeset.Committer;
					// Keeps only the text after the first backslash, so "DOMAIN\name" becomes
					// "name"; a name without a backslash is left as it is.
					if ( committer.IndexOf("\\") != -1 )
					{
						committer = committer.Substring( committer.IndexOf("\\")+1 );
					}
					string changeType = PendingChange.GetLocalizedStringForChangeType( historyItem.Change.ChangeType );
					string comment = historyItem.Changeset.Comment != null ? historyItem.Changeset.Comment : String.Empty;
					// Folds multi-line comments into one line so each entry fits on a single row.
					comment = comment.Replace(Environment.NewLine, " " );

					// The element order must match the column constants above, or sorting and
					// display will use the wrong fields.
					string[] columns = {
						historyItem.Changeset.ChangesetId.ToString(),
						changeType,
						committer,
						historyItem.Changeset.CreationDate.ToShortDateString() + " " + historyItem.Changeset.CreationDate.ToShortTimeString(),
						comment,
						historyItem.Change.Item.ServerItem
					};
					ListViewItem viewItem = new ListViewItem(columns);
					// The command-state checks and menu handlers read this HistoryItem back from
					// the selected row.
					viewItem.Tag = historyItem;
					historyListView.Items.Add(viewItem);
				}
				LabelItem labelItem = baseHItem as LabelItem;
				if ( null != labelItem )
				{
					string committer = labelItem.Label.OwnerName;
					if ( committer.IndexOf("\\") != -1 )
					{
						committer = committer.Substring( committer.IndexOf("\\")+1 );
					}
					string comment = labelItem.Label.Comment != null ? labelItem.Label.Comment : String.Empty;
					comment = comment.Replace(Environment.NewLine, " " );

					// Label rows reuse the changeset layout: the label id goes in the changeset
					// column, the fixed text "label" in the change column, and the label name in
					// the path column.
					string[] columns = {
						labelItem.Label.LabelId.ToString(),
						"label",
						committer,
						labelItem.Label.LastModifiedDate.ToShortDateString() + " " + labelItem.Label.LastModifiedDate.ToShortTimeString(),
						comment,
						labelItem.Label.Name
					};
					ListViewItem viewItem = new ListViewItem(columns);
					// No Tag is set here, so a selected label row makes both View and Compare
					// disabled.
					historyListView.Items.Add(viewItem);
				}
			}
		}

		void InitializeComponentEx()
		{
			// Replace the list's default font with the MenuFont.
			this.historyListView.Font = System.Windows.Forms.SystemInformation.MenuFont;
			columnSorter_ = new ColumnSorter();
			historyListView.ListViewItemSorter = columnSorter_;
			historyListView.ColumnClick += new ColumnClickEventHandler(historyListView_ColumnClick);
			// Sorts by the path column at startup, using the same handler that a header click
			// runs.
			historyListView_ColumnClick(this, new ColumnClickEventArgs( HistoryControl.ServerItemColumn ));
		}

		/// <summary>
		/// Enabled only when exactly one changeset row is selected and its item has DeletionId 0,
		/// meaning it has not been deleted.
		/// </summary>
		private bool CommandViewState()
		{
			if (historyListView.SelectedItems.Count != 1)
			{
				return false;
			}

			HistoryItem item = historyListView.SelectedItems[0].Tag as HistoryItem;
			if (item == null)
			{
				return false;
			}

			return item.Change.Item.DeletionId == 0;
		}

		/// <summary>
		/// Allows one or two selected changeset rows with no deleted items; a single row is
		/// compared with its local workspace file.
		/// </summary>
		private bool CommandCompareState()
		{
			if (historyListView.SelectedItems.Count == 0 || historyListView.SelectedItems.Count > 2)
			{
				return false;
			}

			if (historyListView.SelectedItems.Count == 1)
			{
				HistoryItem item = historyListView.SelectedItems[0].Tag as HistoryItem;
				if (item == null)
				{
					return false;
				}
				return item.Change.Item.DeletionId == 0;
			}
			else if (historyListView.SelectedItems.Count == 2)
			{
				HistoryItem item0 = historyListView.SelectedItems[0].Tag as HistoryItem;
				HistoryItem item1 = historyListView.SelectedItems[1].Tag as HistoryItem;
				if (item0 == null ||
				    item1 == null)
				{
					return false;
				}
				return item0.Change.Item.DeletionId == 0 &&
					   item1.Change.Item.DeletionId == 0;
			}

			return false;
		}

		/// <summary>
		/// Enabled states are recomputed every time the menu opens, so the click handlers rely on a
		/// selection that has already passed these checks.
		/// </summary>
		private void mnuHistory_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			mnuHistoryCompare.Enabled = CommandCompareState();
			mnuHistoryView.Enabled = CommandViewState();
		}

		private void mnuHistoryCompare_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Compare the selected version with a second selected version or with the local file.
				HistoryItem historyItem0 = historyListView.SelectedItems[0].Tag as HistoryItem;
				// Builds a changeset version spec, for example changeset 42 gives "C42", and
				// passes it as both version arguments of the diff item.
				VersionSpec version0 = VersionSpec.ParseSingleSpec(string.Format("C{0}", historyItem0.Changeset.ChangesetId), VersionControlServer.AuthenticatedUser);
				IDiffItem item0 = Difference.CreateTargetDiffItem(VersionControlServer, historyItem0.Change.Item.ServerItem, version0, 0, version0);
				IDiffItem item1 = null;

				if (historyListView.SelectedItems.Count == 2)
				{
					HistoryItem historyItem1 = historyListView.SelectedItems[1].Tag as HistoryItem;
					VersionSpec version1 = VersionSpec.ParseSingleSpec(string.Format("C{0}", historyItem1.Changeset.ChangesetId), VersionControlServer.AuthenticatedUser);
					item1 = Difference.CreateTargetDiffItem(VersionControlServer, historyItem1.Change.Item.ServerItem, version1, 0, version1);
				}
				else if (historyListView.SelectedItems.Count == 1)
				{
					// With one row, the second side of the diff is the local workspace file that
					// the item's server path maps to.
					string localName = Workspace.GetLocalItemForServerItem(historyItem0.Change.Item.ServerItem);
					item1 = new DiffItemLocalFile(localName, 0, DateTime.Now, false);
				}

				Difference.VisualDiffItems(VersionControlServer, item0, item1);
			}
			catch (Exception ex)
			{
				// Any failure, including a missing workspace mapping, is shown in a message box
				// instead of being thrown to the host.
				MessageBox.Show(this, ex.Message, "Branch History");
			}
		}

		private void mnuHistoryView_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (historyListView.SelectedItems.Count == 1)
				{
					HistoryItem historyItem = historyListView.SelectedItems[0].Tag as HistoryItem;
					Item item = historyItem.Change.Item;

					if (item.ItemType == ItemType.File)
					{
						// The temp name is the base name plus ";" and the changeset id, so
						// "$/Proj/Foo.cs" at changeset 42 becomes "Foo;42.cs".
						string fileID = String.Format("{0};{1}", Path.GetFileNameWithoutExtension(VersionControlPath.GetFileName(item.ServerItem)), item.ChangesetId);
						string extension = VersionControlPath.GetExtension(item.ServerItem);

						string tmpDir = Path.Combine( Environment.ExpandEnvironmentVariables("%TEMP%"), "TFSTemp" );
						if ( !Directory.Exists(tmpDir) )
						{
							Directory.CreateDirectory(tmpDir);
						}
						string tmpName = Path.Combine(tmpDir, String.Format("{0}{1}", fileID, extension) );
						int index = 0;
						// When that name is taken, a two-digit counter starting at 00 is appended,
						// giving "Foo;4200.cs", then "Foo;4201.cs", and so on.
						while ( File.Exists(tmpName) )
						{
							tmpName = Path.Combine( tmpDir, String.Format("{0}{1:D2}{2}", fileID, index++, extension) );
						}

						item.DownloadFile(tmpName);

						// Without a DTE object, the file is still downloaded but not opened.
						if (envDTE_ != null)
						{
							envDTE_.ExecuteCommand("File.OpenFile", tmpName);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Branch History");
			}
		}

		/// <summary>
		/// Clicking the current sort column reverses the order; clicking any other column makes it
		/// the sort column in ascending order. Sort() then reapplies the order.
		/// </summary>
		private void historyListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			if (e.Column == columnSorter_.SortColumn)
			{
				if (columnSorter_.Order == SortOrder.Ascending)
				{
					columnSorter_.Order = SortOrder.Descending;
				}
				else
				{
					columnSorter_.Order = SortOrder.Ascending;
				}
			}
			else
			{
				columnSorter_.SortColumn = e.Column;
				columnSorter_.Order = SortOrder.Ascending;
			}

			historyListView.Sort();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit Dispose call, not during
			// finalization.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.historyListView = new System.Windows.Forms.ListView();
			this.colChangeset = new System.Windows.Forms.ColumnHeader();
			this.colChange = new System.Windows.Forms.ColumnHeader();
			this.colUser = new System.Windows.Forms.ColumnHeader();
			this.colDate = new System.Windows.Forms.ColumnHeader();
			this.colComment = new System.Windows.Forms.ColumnHeader();
			this.colServerItem = new System.Windows.Forms.ColumnHeader();
			this.mnuHistory = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.mnuHistoryView = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHistoryCompare = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHistory.SuspendLayout();
			this.SuspendLayout();
			// 
			// historyListView
			// 
			this.historyListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.colChangeset,
																							  this.colChange,
																							  this.colUser,
																							  this.colDate,
																							  this.colComment,
																							  this.colServerItem});
			this.historyListView.ContextMenuStrip = this.mnuHistory;
			this.historyListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.historyListView.FullRowSelect = true;
			this.historyListView.LabelWrap = false;
			this.historyListView.Location = new System.Drawing.Point(0, 0);
			this.historyListView.Name = "historyListView";
			this.historyListView.ShowItemToolTips = true;
			this.historyListView.Size = new System.Drawing.Size(689, 244);
			this.historyListView.TabIndex = 0;
			this.historyListView.UseCompatibleStateImageBehavior = false;
			this.historyListView.View = System.Windows.Forms.View.Details;
			// 
			// colChangeset
			// 
			this.colChangeset.Text = "Changeset";
			this.colChangeset.Width = 50;
			// 
			// colChange
			// 
			this.colChange.Text = "Change";
			this.colChange.Width = 100;
			// 
			// colUser
			// 
			this.colUser.Text = "User";
			this.colUser.Width = 100;
			// 
			// colDate
			// 
			this.colDate.Text = "Date";
			this.colDate.Width = 120;
			// 
			// colComment
			// 
			this.colComment.Text = "Comment";
			this.colComment.Width = 219;
			// 
			// colServerItem
			// 
			this.colServerItem.Text = "Path";
			this.colServerItem.Width = 300;
			// 
			// mnuHistory
			// 
			this.mnuHistory.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																						this.mnuHistoryView,
																						this.mnuHistoryCompare});
			this.mnuHistory.Name = "mnuHistory";
			this.mnuHistory.Size = new System.Drawing.Size(141, 48);
			this.mnuHistory.Opening += new System.ComponentModel.CancelEventHandler(this.mnuHistory_Opening);
			// 
			// mnuHistoryView
			// 
			this.mnuHistoryView.Name = "mnuHistoryView";
			this.mnuHistoryView.Size = new System.Drawing.Size(140, 22);
			this.mnuHistoryView.Text = "View";
			this.mnuHistoryView.Click += new System.EventHandler(this.mnuHistoryView_Click);
			// 
			// mnuHistoryCompare
			// 
			this.mnuHistoryCompare.Name = "mnuHistoryCompare";
			this.mnuHistoryCompare.Size = new System.Drawing.Size(140, 22);
			this.mnuHistoryCompare.Text = "Compare...";
			this.mnuHistoryCompare.Click += new System.EventHandler(this.mnuHistoryCompare_Click);
			// 
			// HistoryControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.historyListView);
			this.Name = "HistoryControl";
			this.Size = new System.Drawing.Size(689, 244);
			this.mnuHistory.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
}
}
