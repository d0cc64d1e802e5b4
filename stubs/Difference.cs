// Replacement for the Team Foundation client's compare: the two sides of a diff, a version from
// the server or a local file, shown by running "diff -u" with its output on the console.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
	public interface IDiffItem
	{
	}

	public class DiffItemLocalFile : IDiffItem
	{
		internal string m_localPath;

		public DiffItemLocalFile(string localPath, int codePage, DateTime lastModified, bool isTemporary)
		{
			m_localPath = localPath;
		}
	}

	internal class DiffItemVersionedFile : IDiffItem
	{
		internal Item m_item;

		internal DiffItemVersionedFile(Item item)
		{
			m_item = item;
		}
	}

	public static class Difference
	{
		// The path's version as of the changeset that version names.
		public static IDiffItem CreateTargetDiffItem(VersionControlServer versionControlServer, string path, VersionSpec version, int deletionId, VersionSpec versionAtPath)
		{
			return new DiffItemVersionedFile(versionControlServer.GetItem(path, version.ChangesetId));
		}

		public static void VisualDiffItems(VersionControlServer versionControlServer, IDiffItem source, IDiffItem target)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("diff", "-u " + DiffArguments(source) + " " + DiffArguments(target));
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			using (Process process = Process.Start(startInfo))
			{
				Console.Write(process.StandardOutput.ReadToEnd());
				process.WaitForExit();
			}
		}

		// A versioned side is written to a temporary file and labelled with its path and changeset.
		private static string DiffArguments(IDiffItem diffItem)
		{
			DiffItemVersionedFile versionedFile = diffItem as DiffItemVersionedFile;
			if (versionedFile == null)
			{
				return String.Format("\"{0}\"", ((DiffItemLocalFile)diffItem).m_localPath);
			}
			string fileName = Path.GetTempFileName();
			versionedFile.m_item.DownloadFile(fileName);
			return String.Format("--label \"{0};C{1}\" \"{2}\"", versionedFile.m_item.ServerItem, versionedFile.m_item.ChangesetId, fileName);
		}
	}
}

namespace Microsoft.TeamFoundation.VersionControl.Common
{
	// Replacement for the client's helpers on "$/" server paths.
	public static class VersionControlPath
	{
		public static string GetFileName(string item)
		{
			return item.Substring(item.LastIndexOf('/') + 1);
		}

		public static string GetExtension(string item)
		{
			return Path.GetExtension(GetFileName(item));
		}
	}
}
