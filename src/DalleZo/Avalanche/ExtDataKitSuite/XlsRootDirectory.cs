/*
 * Reads a structured-storage directory stream, starting at the header's root directory sector, and
 * splits it into 128-byte directory entries. A second pass turns each entry's child, left-sibling
 * and right-sibling numbers into object references. The first root-typed entry is kept as
 * RootEntry. Entries and FindEntry then answer lookups over the parsed list.
 */
using System.Collections;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	internal class XlsRootDirectory
	{
		private XlsHeader m_hdr;
		private ArrayList m_entries;
		private XlsDirectoryEntry m_root;

		public XlsRootDirectory(XlsHeader hdr)
		{
			m_hdr = hdr;
			XlsStream stream = new XlsStream(hdr, hdr.RootDirectoryEntryStart);
	        byte[] bytes = stream.ReadStream();
			byte[] part;
			ArrayList entries = new ArrayList();

			// Each entry takes 128 bytes and a shorter trailing remainder is dropped: 500 bytes
			// give entries at offsets 0, 128 and 256 and ignore the last 116.
			for(int i=0;i+128<=bytes.Length;i+=128)
			{
				part = new byte[128];
				System.Buffer.BlockCopy(bytes,i,part,0,part.Length);
				entries.Add(new XlsDirectoryEntry(part));
			}
			
			m_entries = entries;

			XlsDirectoryEntry entry;

			for(int i=0;i<entries.Count;i++)
			{
				entry = (XlsDirectoryEntry)entries[i];

				if(m_root==null && entry.EntryType==STGTY.STGTY_ROOT)
				{
					m_root = entry;
				}

				// uint.MaxValue marks an absent link; numbers beyond the list are also skipped, so
				// the reference stays unset.
				if(entry.ChildSid!=uint.MaxValue && entry.ChildSid<(uint)entries.Count)
				{
					entry.Child = (XlsDirectoryEntry)entries[(int)entry.ChildSid];
				}

				if(entry.LeftSiblingSid!=uint.MaxValue && entry.LeftSiblingSid<(uint)entries.Count)
				{
					entry.LeftSibling = (XlsDirectoryEntry)entries[(int)entry.LeftSiblingSid];
				}

				if(entry.RightSiblingSid!=uint.MaxValue && entry.RightSiblingSid<(uint)entries.Count)
				{
					entry.RightSibling = (XlsDirectoryEntry)entries[(int)entry.RightSiblingSid];
				}
			}
		}

		/// <summary>
		/// Linear scan with exact, case-sensitive string equality; returns the first match or null.
		/// </summary>
		public XlsDirectoryEntry FindEntry(string EntryName)
		{
			foreach(XlsDirectoryEntry entry in m_entries)
			{
				if(entry.EntryName == EntryName)
				{
					return entry;
				}
			}

			return null;
		}
		
		public ArrayList Entries
		{
			get
			{
				return m_entries;
			}
		}

		public XlsDirectoryEntry RootEntry
		{
			get
			{
				return m_root;
			}
		}
	}
}
