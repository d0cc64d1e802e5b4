// Stand-in for Team Explorer's version control package of Visual Studio: the Source Control
// Explorer, its workspace and the items selected in it.
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.VisualStudio.TeamFoundation.VersionControl
{
	public class VersionControlExt
	{
		private VersionControlExplorerExt m_explorer;

		public VersionControlExt(VersionControlExplorerExt explorer)
		{
			m_explorer = explorer;
		}

		public VersionControlExplorerExt Explorer
		{
			get{ return m_explorer; }
		}
	}

	public class VersionControlExplorerExt
	{
		private Workspace m_workspace;
		private VersionControlExplorerItem[] m_selectedItems;

		public VersionControlExplorerExt(Workspace workspace, VersionControlExplorerItem[] selectedItems)
		{
			m_workspace = workspace;
			m_selectedItems = selectedItems;
		}

		public Workspace Workspace
		{
			get{ return m_workspace; }
		}

		public VersionControlExplorerItem[] SelectedItems
		{
			get{ return m_selectedItems; }
		}
	}

	public class VersionControlExplorerItem
	{
		private string m_sourceServerPath;
		private string m_localPath;

		public VersionControlExplorerItem(string sourceServerPath, string localPath)
		{
			m_sourceServerPath = sourceServerPath;
			m_localPath = localPath;
		}

		public string SourceServerPath
		{
			get{ return m_sourceServerPath; }
		}

		// Null when the item has no local copy.
		public string LocalPath
		{
			get{ return m_localPath; }
		}
	}
}
