using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// IMGUI file picker. It lists the folder above, the folders and the files whose extension is in
/// extensions, starting in the working folder. draw() returns true once a file is picked
/// (outputFile) or Cancel is pressed (outputFile null).
/// </summary>
public class FileBrowser
{
	public List<string> extensions = new List<string>();
	public FileInfo outputFile;

	DirectoryInfo Location;
	List<DirectoryInformation> Dirs = new List<DirectoryInformation>();
	List<FileInformation> Files = new List<FileInformation>();

	public FileBrowser()
	{
		Location = new DirectoryInfo(Directory.GetCurrentDirectory());
	}

	void Open(DirectoryInfo D)
	{
		Location = D;
		Dirs.Clear();
		Files.Clear();
		DirectoryInfo[] DL = D.GetDirectories();
		System.Array.Sort(DL, (A, B) => string.Compare(A.Name, B.Name));
		foreach (DirectoryInfo S in DL)
			Dirs.Add(new DirectoryInformation(S));
		FileInfo[] FL = D.GetFiles();
		System.Array.Sort(FL, (A, B) => string.Compare(A.Name, B.Name));
		foreach (FileInfo F in FL)
		{
			// An empty extension list shows every file.
			if (extensions.Count == 0 || extensions.Contains(F.Extension.ToLower()))
				Files.Add(new FileInformation(F));
		}
	}

	public bool draw()
	{
		// Filled on the first draw, so extensions added after construction count.
		if (Dirs.Count == 0 && Files.Count == 0) Open(Location);

		GUILayout.Label(new GUIContent(Location.FullName));
		if (Location.Parent != null && GUILayout.Button(new GUIContent("..")))
		{
			Open(Location.Parent);
			return false;
		}
		foreach (DirectoryInformation D in Dirs)
		{
			if (D.button())
			{
				Open(D.di);
				return false;
			}
		}
		foreach (FileInformation F in Files)
		{
			if (F.button())
			{
				outputFile = new FileInfo(F.fi.FullName);
				return true;
			}
		}
		if (GUILayout.Button(new GUIContent("Cancel")))
		{
			outputFile = null;
			return true;
		}
		return false;
	}
}
