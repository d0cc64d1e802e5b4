// Replacement for the Team Foundation version control client: the changesets, items, versions,
// branch trees and labels that VersionControlServer answers with. Only the members that the
// add-in calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
	[Flags]
	public enum ChangeType
	{
		None = 0,
		Add = 1,
		Edit = 2,
		Delete = 4,
		Branch = 8
	}

	public enum ItemType
	{
		File = 1
	}

	public enum RecursionType
	{
		None = 0
	}

	public static class PendingChange
	{
		// Names each flag in lower case, e.g. "edit" or "add, edit".
		public static string GetLocalizedStringForChangeType(ChangeType changeType)
		{
			return changeType.ToString().ToLowerInvariant();
		}
	}

	/// <summary>A file as one changeset left it.</summary>
	public class Item
	{
		private string m_serverItem;
		private int m_changesetId;
		private int m_deletionId;
		private string m_text;

		internal Item(string serverItem, int changesetId, int deletionId, string text)
		{
			m_serverItem = serverItem;
			m_changesetId = changesetId;
			m_deletionId = deletionId;
			m_text = text;
		}

		public string ServerItem
		{
			get{ return m_serverItem; }
		}

		public int ChangesetId
		{
			get{ return m_changesetId; }
		}

		// The changeset that deleted the item, or 0 when this version is not a delete.
		public int DeletionId
		{
			get{ return m_deletionId; }
		}

		public ItemType ItemType
		{
			get{ return ItemType.File; }
		}

		internal string Text
		{
			get{ return m_text; }
		}

		public void DownloadFile(string localFileName)
		{
			File.WriteAllText(localFileName, m_text);
		}
	}

	public class Change
	{
		private ChangeType m_changeType;
		private Item m_item;

		internal Change(ChangeType changeType, Item item)
		{
			m_changeType = changeType;
			m_item = item;
		}

		public ChangeType ChangeType
		{
			get{ return m_changeType; }
		}

		public Item Item
		{
			get{ return m_item; }
		}
	}

	public class Changeset
	{
		private int m_changesetId;
		private string m_committer;
		private DateTime m_creationDate;
		private string m_comment;
		internal List<Change> m_changes = new List<Change>();

		internal Changeset(int changesetId, string committer, DateTime creationDate, string comment)
		{
			m_changesetId = changesetId;
			m_committer = committer;
			m_creationDate = creationDate;
			m_comment = comment;
		}

		public int ChangesetId
		{
			get{ return m_changesetId; }
		}

		public string Committer
		{
			get{ return m_committer; }
		}

		public DateTime CreationDate
		{
			get{ return m_creationDate; }
		}

		public string Comment
		{
			get{ return m_comment; }
		}

		public Change[] Changes
		{
			get{ return m_changes.ToArray(); }
		}
	}

	/// <summary>A version: the changeset that it names, or every changeset for Latest.</summary>
	public class VersionSpec
	{
		public static readonly VersionSpec Latest = new VersionSpec(Int32.MaxValue);

		private int m_changesetId;

		internal VersionSpec(int changesetId)
		{
			m_changesetId = changesetId;
		}

		internal int ChangesetId
		{
			get{ return m_changesetId; }
		}

		// Reads a changeset spec such as "C42".
		public static VersionSpec ParseSingleSpec(string versionSpec, string user)
		{
			return new ChangesetVersionSpec(Int32.Parse(versionSpec.Substring(1)));
		}
	}

	public class ChangesetVersionSpec : VersionSpec
	{
		public ChangesetVersionSpec(int changesetId) : base(changesetId)
		{
		}
	}

	public class ItemSpec
	{
		private string m_item;

		public ItemSpec(string item, RecursionType recursionType, int deletionId)
		{
			m_item = item;
		}

		public string Item
		{
			get{ return m_item; }
		}
	}

	public class BranchRelative
	{
		private Item m_branchToItem;
		private Item m_branchFromItem;

		internal BranchRelative(Item branchToItem, Item branchFromItem)
		{
			m_branchToItem = branchToItem;
			m_branchFromItem = branchFromItem;
		}

		// The item as its branch made it; at the root, the item as it was added.
		public Item BranchToItem
		{
			get{ return m_branchToItem; }
		}

		// The source at the version that was branched; null at the root.
		public Item BranchFromItem
		{
			get{ return m_branchFromItem; }
		}
	}

	/// <summary>A node of a branch tree: its items, and the items branched from it.</summary>
	public class BranchHistoryTreeItem
	{
		private BranchRelative m_relative;
		internal List<BranchHistoryTreeItem> m_children = new List<BranchHistoryTreeItem>();
		internal BranchHistoryTreeItem m_requestedItem;

		internal BranchHistoryTreeItem(BranchRelative relative)
		{
			m_relative = relative;
		}

		public BranchRelative Relative
		{
			get{ return m_relative; }
		}

		public ICollection Children
		{
			get{ return m_children; }
		}

		// Answered by the root: the node of the item that the tree was asked for.
		public BranchHistoryTreeItem GetRequestedItem()
		{
			return m_requestedItem;
		}
	}

	public class VersionControlLabel
	{
		private int m_labelId;
		private string m_name;
		private string m_ownerName;
		private DateTime m_lastModifiedDate;
		private string m_comment;
		internal List<string> m_items = new List<string>();

		internal VersionControlLabel(int labelId, string name, string ownerName, DateTime lastModifiedDate, string comment)
		{
			m_labelId = labelId;
			m_name = name;
			m_ownerName = ownerName;
			m_lastModifiedDate = lastModifiedDate;
			m_comment = comment;
		}

		public int LabelId
		{
			get{ return m_labelId; }
		}

		public string Name
		{
			get{ return m_name; }
		}

		public string OwnerName
		{
			get{ return m_ownerName; }
		}

		public DateTime LastModifiedDate
		{
			get{ return m_lastModifiedDate; }
		}

		public string Comment
		{
			get{ return m_comment; }
		}
	}
}
