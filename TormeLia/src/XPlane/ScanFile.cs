/*
 * Reads simulator definition text files line by line and turns matching lines into FlightSimEvent
 * and FlightSimVariable entries, which it adds to a shared XPlaneFinderResult. The abstract base
 * holds the FileInfo and a slash counter. Each subclass opens its file with a StreamReader only
 * inside its own Scan override, so construction does no I/O. For each line, a subclass decides
 * whether it yields an event, a variable or nothing. The result object drops some names and skips
 * duplicates, so the scanners pass candidates along without checking them.
 */
using TormeLia.SimConnectDefinitions;
using System;
using System.IO;
using System.Linq;

namespace TormeLia.XPlane
{
	public abstract class ScanFile
	{
		public FileInfo defFile;
		public abstract void Scan(XPlaneFinderResult retRes);
		public ScanFile(FileInfo inFile)
		{
			defFile = inFile;
		}
		/// <summary>
		/// Counts '/' characters in the string; for example, "sim/cockpit/x" gives 2, the minimum
		/// the dataref, object and Lua scanners require before treating text as a path.
		/// </summary>
		public int countSlash(string inp)
		{
			return inp.ToCharArray().Count(c => c == '/');
		}
	}

	public class GuidFile : ScanFile
	{
		public GuidFile(FileInfo inFile) : base(inFile)
		{
		}
		public override void Scan(XPlaneFinderResult retRes)
		{
			using (StreamReader reader = new StreamReader(this.defFile.FullName))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					//get commands:
					if (line.StartsWith("{"))
					{
						if (line.Contains("event:"))
						{
							// Takes everything after "event:" (6 characters) to the end of the
							// line. For example, "{... event:sim/a/b" gives "sim/a/b", and its
							// first segment "sim" becomes the event name.
							string command = line.Substring(line.IndexOf("event:") + 6);
							string evtName = command.Split(new char[] { '/' })[0];
							retRes.AddEvent(new FlightSimEvent(evtName, command, "", FS_EVENT_TYPE.XPLANE_COMMAND));
						}
					}
				}
			}
		}
	}

	public class DataRefsFile : ScanFile
	{
		public DataRefsFile(FileInfo inFile) : base(inFile)
		{
		}
		public override void Scan(XPlaneFinderResult retRes)
		{
			//Data ref attributes defined at X-Plane Data Reference Documentation
			//set decode character
			char[] split = { '\t' };
			//read all variables
			using (StreamReader reader = new StreamReader(this.defFile.FullName))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					if (line.Contains("\t"))
					{
						if (countSlash(line) < 2) continue; //skip datarefs that do not include at last 2 slashes
						// RemoveEmptyEntries keeps consecutive tabs from producing empty columns.
						// Field 0 is the path, field 2 is the upper-cased function, and fields 3
						// and 4 are optional units that default to empty strings.
						string[] splitLine = line.Split(split, StringSplitOptions.RemoveEmptyEntries);
						string fullDataref = splitLine[0];
						// The third tab field is required; a line with a slash but fewer than
						// three non-empty fields is skipped.
						if (splitLine.Length < 3) continue;
						string function = splitLine[2].ToUpper();
						string unitsFull = "";
						if (splitLine.Length > 3)
							unitsFull = splitLine[3];
						string unitsIndexed = "";
						if (splitLine.Length > 4)
							unitsIndexed = splitLine[4];
						// Nombre completo del dataref y nombre solo
						string dataRefSimple = "";
						// The second path segment is the short name; for example, "sim/cockpit/x"
						// gives "cockpit". A path with no slash in its first field keeps the whole
						// string.
						string[] splitDref = fullDataref.Split('/');
						dataRefSimple = splitDref[0];
						if (splitDref.Length > 1)
						{
							dataRefSimple = splitDref[1];
						}
						retRes.AddVariable(new FlightSimVariable(dataRefSimple, "DREF:", fullDataref, unitsFull, unitsIndexed, function));
					}
				}
			}
		}
	}
	public class CommandsFile : ScanFile
	{
		public CommandsFile(FileInfo inFile) : base(inFile)
		{
		}
		public override void Scan(XPlaneFinderResult retRes)
		{
			using (StreamReader reader = new StreamReader(this.defFile.FullName))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					//get commands:
					string[] splitLine = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (splitLine.Length == 0) continue;
					string command = splitLine[0];
					string descr = "";
					for (int i = 1; i < splitLine.Length; i++)
						descr += splitLine[i] + " ";
					string[] splitCommand = command.Split(new char[] { '/' });
					string evtName = splitCommand[0];
					if (splitCommand.Length > 1)
						evtName = splitCommand[1];
					retRes.AddEvent(new FlightSimEvent(evtName, command, descr, FS_EVENT_TYPE.XPLANE_COMMAND));
				}
			}
		}
	}
	public class DataRefToolFile : ScanFile
	{
		public DataRefToolFile(FileInfo inFile) : base(inFile)
		{
		}
		public override void Scan(XPlaneFinderResult retRes)
		{
			using (StreamReader reader = new StreamReader(this.defFile.FullName))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					//get dataref:
					if (defFile.Name.ToLower().Contains("drt_last_run_datarefs"))
						retRes.AddVariable(new FlightSimVariable(
							"DRT", "DREF:",
							line, "", "", "Y"));
					//get commands:
					else if (defFile.Name.ToLower().Contains("drt_last_run_commandrefs.txt"))
						retRes.AddEvent(new FlightSimEvent(
							"DRT", line, "", FS_EVENT_TYPE.XPLANE_COMMAND));
				}
			}
		}
	}
	public class ObjectFile : ScanFile
	{
		public ObjectFile(FileInfo inFile) : base(inFile)
		{
		}
		public override void Scan(XPlaneFinderResult retRes)
		{
			using (StreamReader reader = new StreamReader(this.defFile.FullName))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					//get commands:
					if (!line.ToLower().Contains("/"))
						continue;
					// Each tab- or space-separated token with at least two slashes is taken, with
					// any text up to '=' removed; for example, "x=sim/a/b" becomes "sim/a/b". A
					// line containing "manip" anywhere yields commands, and any other line yields
					// datarefs.
					string[] splitLine = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string up in splitLine)
					{
						string update = up;
						if (countSlash(update) < 2) continue;
						int g = update.IndexOf('=');
						if (g >= 0)
							update = update.Substring(g + 1); //remove any add or subtract of a value greater than 0
						if (line.Contains("manip"))
							retRes.AddEvent(new FlightSimEvent("Objects", update, "", FS_EVENT_TYPE.XPLANE_COMMAND));
						else
							retRes.AddVariable(new FlightSimVariable("Objects", "DREF:", update, "", "", "Y"));
					}
				}
			}
		}
	}
	public class LuaFile : ScanFile
	{
		public LuaFile(FileInfo inFile) : base(inFile)
		{
		}
		public override void Scan(XPlaneFinderResult retRes)
		{
			using (StreamReader reader = new StreamReader(this.defFile.FullName))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null) break;
					//get commands:
					if (!line.Contains("/") || !line.Contains("\"")) continue;
					// Splitting on double quotes yields both quoted and unquoted pieces, and only
					// pieces with two or more slashes survive. The "command" test runs first, so a
					// line mentioning both words produces an event, and a line with neither
					// produces nothing.
					string[] splitLine = line.Split(new char[] { '\"' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string update in splitLine)
					{
						if (countSlash(update) < 2) continue;
						if (line.ToLower().Contains("command"))
							retRes.AddEvent(new FlightSimEvent("LUA", update, "", FS_EVENT_TYPE.XPLANE_COMMAND));
						else if (line.ToLower().Contains("dataref"))
							retRes.AddVariable(new FlightSimVariable("LUA", "DREF:", update, "", "", "Y"));
					}
				}
			}
		}
	}
}
