// Replacement for the Team Foundation server and its client: VersionControlServer reads a
// repository file (its format is in the README) and answers history, branch and label queries
// from it. Workspace maps "$/" to one local folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
	public class VersionControlServer
	{
		private List<Changeset> m_changesets = new List<Changeset>();
		private List<VersionControlLabel> m_labels = new List<VersionControlLabel>();
		// The source of each branched path, as it stood when it was branched.
		private Dictionary<string, Item> m_branchSources = new Dictionary<string, Item>();

		public VersionControlServer(string repositoryFile)
		{
			// The newest item of each path, while the changesets are read in order.
			Dictionary<string, Item> latest = new Dictionary<string, Item>();
			Changeset changeset = null;
			VersionControlLabel label = null;
			foreach (string line in File.ReadAllLines(repositoryFile))
			{
				if (line.Trim().Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				string keyword = line.Split(' ')[0];
				string[] fields;
				Item item = null;
				ChangeType changeType = ChangeType.None;
				switch (keyword)
				{
					case "changeset":
						fields = line.Split(new char[] { ' ' }, 5);
						changeset = new Changeset(Int32.Parse(fields[1]), fields[2], ParseDate(fields[3]), fields[4]);
						m_changesets.Add(changeset);
						break;
					case "add":
					case "edit":
						fields = line.Split(new char[] { ' ' }, 3);
						item = new Item(fields[1], changeset.ChangesetId, 0, fields[2].Replace("\\n", Environment.NewLine));
						changeType = keyword == "add" ? ChangeType.Add : ChangeType.Edit;
						break;
					case "delete":
						fields = line.Split(new char[] { ' ' }, 2);
						item = new Item(fields[1], changeset.ChangesetId, changeset.ChangesetId, latest[fields[1]].Text);
						changeType = ChangeType.Delete;
						break;
					case "branch":
						fields = line.Split(new char[] { ' ' }, 3);
						// A source that the file never added was destroyed: the branch keeps no source.
						Item source;
						if (latest.TryGetValue(fields[2], out source))
						{
							m_branchSources[fields[1]] = source;
						}
						item = new Item(fields[1], changeset.ChangesetId, 0, source != null ? source.Text : "");
						changeType = ChangeType.Branch;
						break;
					case "label":
						fields = line.Split(new char[] { ' ' }, 5);
						label = new VersionControlLabel(m_labels.Count + 1, fields[1], fields[2], ParseDate(fields[3]), fields[4]);
						m_labels.Add(label);
						break;
					case "item":
						label.m_items.Add(line.Split(new char[] { ' ' }, 2)[1]);
						break;
					default:
						throw new FormatException("Unknown repository line: " + line);
				}
				if (item != null)
				{
					changeset.m_changes.Add(new Change(changeType, item));
					latest[item.ServerItem] = item;
				}
			}
		}

		private static DateTime ParseDate(string text)
		{
			return DateTime.ParseExact(text, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
		}

		public string AuthenticatedUser
		{
			get{ return Environment.UserName; }
		}

		/// <summary>
		/// The changesets that changed the path, newest first, each holding only its changes of that
		/// path. The version only names the item; the project asks for no user or version bounds.
		/// </summary>
		public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user, VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode, bool includeDownloadInfo)
		{
			List<Changeset> history = new List<Changeset>();
			for (int i = m_changesets.Count - 1; i >= 0 && history.Count < maxCount; i--)
			{
				Changeset changeset = m_changesets[i];
				Changeset pathChangeset = new Changeset(changeset.ChangesetId, changeset.Committer, changeset.CreationDate, changeset.Comment);
				pathChangeset.m_changes = changeset.m_changes.FindAll(delegate(Change change) { return change.Item.ServerItem == path; });
				if (pathChangeset.m_changes.Count > 0)
				{
					history.Add(pathChangeset);
				}
			}
			return history;
		}

		/// <summary>
		/// For each spec, the root of its item's branch tree: the ancestor that no branch created.
		/// The version only names the item.
		/// </summary>
		public BranchHistoryTreeItem[][] GetBranchHistory(ItemSpec[] itemSpecs, VersionSpec version)
		{
			BranchHistoryTreeItem[][] trees = new BranchHistoryTreeItem[itemSpecs.Length][];
			for (int i = 0; i < itemSpecs.Length; i++)
			{
				string rootPath = itemSpecs[i].Item;
				Item source;
				while (m_branchSources.TryGetValue(rootPath, out source))
				{
					rootPath = source.ServerItem;
				}
				BranchHistoryTreeItem root = new BranchHistoryTreeItem(new BranchRelative(GetItem(rootPath, 0), null));
				AddBranches(root, root, itemSpecs[i].Item);
				trees[i] = new BranchHistoryTreeItem[] { root };
			}
			return trees;
		}

		// Adds the branches made from the node's path below it, and marks the requested node at the root.
		private void AddBranches(BranchHistoryTreeItem root, BranchHistoryTreeItem node, string requestedPath)
		{
			string path = node.Relative.BranchToItem.ServerItem;
			if (path == requestedPath)
			{
				root.m_requestedItem = node;
			}
			foreach (Changeset changeset in m_changesets)
			{
				foreach (Change change in changeset.m_changes)
				{
					Item source;
					if (change.ChangeType == ChangeType.Branch && m_branchSources.TryGetValue(change.Item.ServerItem, out source) && source.ServerItem == path)
					{
						BranchHistoryTreeItem child = new BranchHistoryTreeItem(new BranchRelative(change.Item, source));
						node.m_children.Add(child);
						AddBranches(root, child, requestedPath);
					}
				}
			}
		}

		// The path's item as of the changeset, or its first item for 0.
		internal Item GetItem(string path, int changesetId)
		{
			Item found = null;
			foreach (Changeset changeset in m_changesets)
			{
				foreach (Change change in changeset.m_changes)
				{
					if (change.Item.ServerItem == path && (changeset.ChangesetId <= changesetId || found == null))
					{
						found = change.Item;
					}
				}
			}
			return found;
		}

		/// <summary>The labels that hold filterItem; a null name or owner means any.</summary>
		public VersionControlLabel[] QueryLabels(string labelName, string labelScope, string owner, bool includeItems, string filterItem, VersionSpec version)
		{
			List<VersionControlLabel> labels = new List<VersionControlLabel>();
			foreach (VersionControlLabel label in m_labels)
			{
				if ((labelName == null || labelName == label.Name) && (owner == null || owner == label.OwnerName) && label.m_items.Contains(filterItem))
				{
					labels.Add(label);
				}
			}
			return labels.ToArray();
		}
	}

	public class Workspace
	{
		private VersionControlServer m_versionControlServer;
		private string m_localFolder;

		public Workspace(VersionControlServer versionControlServer, string localFolder)
		{
			m_versionControlServer = versionControlServer;
			m_localFolder = localFolder;
		}

		public VersionControlServer VersionControlServer
		{
			get{ return m_versionControlServer; }
		}

		// "$/" is mapped to the local folder.
		public string GetLocalItemForServerItem(string serverItem)
		{
			return Path.Combine(m_localFolder, serverItem.Substring(2).Replace('/', Path.DirectorySeparatorChar));
		}
	}
}
