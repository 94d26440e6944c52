/*
 * Collects known definition files from every subfolder of the given folder, skipping any top-level
 * subfolder whose path contains "scenery". It wraps each file in the matching ScanFile subclass,
 * then runs each file's Scan into one XPlaneFinderResult. A failure in one file's scan is logged,
 * and the remaining files are still scanned. A failure while reading folders is logged and shown
 * in a message box, and the result is returned before any scanning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TormeLia.XPlane
{
	public class XPlaneEventFinder
	{
		public XPlaneFinderResult ScanXplane(string xPlaneFolder)
		{
			XPlaneFinderResult retRes = new XPlaneFinderResult();
			List<ScanFile> defFiles = new List<ScanFile>();
			try
			{
				Definitions.Instance.logIt("Getting files... ");
				// Only subfolders are visited, so definition files sitting directly in the chosen
				// folder are never collected.
				string[] aircraftFolders = Directory.GetDirectories(xPlaneFolder);
				//get files:
				foreach (string aircraft in aircraftFolders)
				{
					// The check covers the whole lower-cased path, so a parent folder name
					// containing "scenery" would exclude every subfolder.
					if (!aircraft.ToLower().Contains("scenery"))
					{
						GetFilesRecursively(new DirectoryInfo(aircraft), defFiles);
					}
				}
				Definitions.Instance.logIt("Found " + defFiles.Count + " files to scan!");
				//scan them:
				foreach (ScanFile defFile in defFiles)
				{
					try
					{
						defFile.Scan(retRes);
						Definitions.Instance.logIt("Scanned " + defFile.defFile.FullName);
					}
					catch (Exception xcep)
					{
						Definitions.Instance.logIt("Error " + xcep.Message + " when trying to scan file <" + defFile.defFile.FullName + ">!");
					}
				}

			}
			catch (Exception dirEx)
			{
				Definitions.Instance.logIt("Error " + dirEx.Message + " when trying to access path <" + xPlaneFolder + ">! Scan has been terminated.");
				// The box offers only OK, so both paths return the same, still unscanned, result.
				if (System.Windows.MessageBox.Show("Error " + dirEx.Message + " when trying to access path <" + xPlaneFolder + ">!\nScan has been terminated.", "XPlaneEventFinder", System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
				{ return retRes; };
			}
			return retRes;
		}

		private void GetFilesRecursively(DirectoryInfo xPlanePath, List<ScanFile> defFiles)
		{
			//first get all the files in sub folders:
			foreach (DirectoryInfo subDirInfo in xPlanePath.GetDirectories())
				GetFilesRecursively(subDirInfo, defFiles);
			//GUID datarefs and commands:
			foreach (var subDir in xPlanePath.GetFiles("GUIDS.txt"))
				defFiles.Add(new GuidFile(subDir));
			//regular datarefs:
			foreach (var subDir in xPlanePath.GetFiles("DataRefs.txt"))
				defFiles.Add(new DataRefsFile(subDir));
			//custom datarefs:
			foreach (var subDir in xPlanePath.GetFiles("CDataRefs.txt"))
				defFiles.Add(new DataRefsFile(subDir));
			//regular commands:
			foreach (var subDir in xPlanePath.GetFiles("Commands.txt"))
				defFiles.Add(new CommandsFile(subDir));
			//data ref tool files:
			foreach (var subDir in xPlanePath.GetFiles("drt_last_run_commandrefs.txt"))
				defFiles.Add(new DataRefToolFile(subDir));
			// Both dataref tool files use one class, whose Scan picks commands or datarefs from
			// the file name.
			foreach (var subDir in xPlanePath.GetFiles("drt_last_run_datarefs.txt"))
				defFiles.Add(new DataRefToolFile(subDir));
			//objects:
			foreach (var subDir in xPlanePath.GetFiles("*.obj"))
				defFiles.Add(new ObjectFile(subDir));
			//lua:
			foreach (var subDir in xPlanePath.GetFiles("*.lua"))
				defFiles.Add(new LuaFile(subDir));
		}
	}
}
