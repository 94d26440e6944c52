using System;
using System.Collections.Generic;

namespace TormeLia.WebAPI
{
	/// <summary>
	/// Holds either text or binary content, whole or as a list of parts appended in arrival order.
	/// </summary>
	class VirtualFile
	{
		public string fileName;
		public string content;
		public byte[] binaryData;
		public List<string> contentParts;
		public List<byte[]> binaryParts;
		public int totalParts;
		public int currentPart;

		public VirtualFile(string fname, string content)
		{
			this.fileName = fname;
			this.content = content;
		}

		public VirtualFile(string fname, byte[] binDat)
		{
			this.fileName = fname;
			this.binaryData = new byte[binDat.Length];
			binDat.CopyTo(this.binaryData, 0);
		}

		/// <summary>
		/// Parts are stored by arrival order, not by number: a part whose index is past the current
		/// count is appended, so out-of-order parts end up misplaced. Parse errors are swallowed
		/// and leave the file as it was.
		/// </summary>
		public void UpdateContent(string content, string part, string of)
		{
			// If this file has part numbers, add to the partial list. Otherwise, replace the whole thing
			if (part != null && of != null)
			{
				try
				{
					int ttl = Int32.Parse(of);
					currentPart = Int32.Parse(part);
					// A total of zero is treated as one, so a single-part upload still counts as
					// partitioned.
					if (ttl == 0) ttl = 1;
					// A changed total, or more stored parts than the new total, restarts the list
					// and drops earlier parts.
					if ((contentParts == null) || (totalParts != ttl) || (contentParts.Count > ttl))
					{
						// Make a new part list
						contentParts = new List<string>(totalParts);
						totalParts = ttl;
					}
					if (currentPart < contentParts.Count)
					{
						// Replace this part
						contentParts[currentPart] = content;
					}
					else
					{
						// Add new part
						contentParts.Add(content);
					}
				}
				catch
				{
				}
			}
			else
			{
				if (contentParts != null)
					contentParts.Clear();
				this.content = content;
			}
		}

		public void UpdateContent(byte[] binDat, string part, string of)
		{
			// If this file has part numbers, add to the partial list. Otherwise, replace the whole thing
			if (part != null && of != null)
			{
				try
				{
					// As in the text path, a changed total restarts the binary part list.
					int ttl = Int32.Parse(of);
					if (ttl == 0) ttl = 1;
					if ((binaryParts == null) || (totalParts != ttl) || (binaryParts.Count > ttl))
					{
						binaryParts = new List<byte[]>(ttl);
					}
					totalParts = ttl;
					currentPart = Int32.Parse(part);
					if (currentPart < binaryParts.Count)
					{
						// Replace this part
						binaryParts[currentPart] = binDat;
					}
					else
					{
						// Add new part
						binaryParts.Add(binDat);
					}
				}
				catch
				{
				}
			}
			else
			{
				if (binaryParts != null)
					binaryParts.Clear();
				binaryData = new byte[binDat.Length];
				binDat.CopyTo(this.binaryData, 0);
			}
		}

		public string GetStringContent()
		{
			string cRet = content;
			if (contentParts != null && contentParts.Count > 0)
			{
				cRet = "";
				for (int i = 0; i < contentParts.Count; i++)
					cRet += contentParts[i];
			}
			return cRet;
		}

		public byte[] GetBinaryContent()
		{
			if (binaryParts != null && binaryParts.Count > 0)
			{
				List<byte> bRet = new List<byte>();
				for (int i = 0; i < binaryParts.Count; i++)
					for (int x = 0; x < binaryParts[i].Length; x++)
						bRet.Add(binaryParts[i][x]);
				return bRet.ToArray();
			}
			return binaryData;
		}

		public bool IsPartitioned
		{
			get
			{
				return (totalParts > 0);
			}
		}

		public bool IsComplete
		{
			get
			{
				// Complete means the last part index was just received, regardless of whether
				// earlier parts arrived; for 3 parts, receiving part 2 first reports complete.
				return (this.currentPart == (this.totalParts - 1));
			}
		}
	}
}
