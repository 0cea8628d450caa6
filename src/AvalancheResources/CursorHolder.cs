/*
 * Loads cursors from embedded resources on demand and keeps them until they are unloaded. Each
 * holder adds itself to a shared static list when it is constructed, so LoadAll, UnloadAll and
 * Check can act on every holder ever created. Check loads them all, then unloads them all, and
 * reports whether each resource was found.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace AvalancheResources
{
	internal class CursorHolder
	{
		private string myCursorFileName;
		private Cursor myCursor;

		internal CursorHolder(string cursorFileName)
		{
			myCursorFileName = cursorFileName;
			myCursor = null;
			ourAllCursors.Add(this);
		}

		internal Cursor Cursor
		{
			get
			{
				this.Load();
				return myCursor;
			}
		}

		internal bool Load()
		{
			if (myCursor == null)
			{
				// LoadCursor gives null when no resource matches, so Loaded stays false and the
				// next call tries again.
				myCursor = EmbeddedResourceLoader.LoadCursor(myCursorFileName);
			}
			return Loaded;
		}

		internal void Unload()
		{
			if (myCursor != null)
			{
				myCursor.Dispose();
				myCursor = null;
			}
		}

		internal bool Loaded
		{
			get
			{
				return myCursor != null;
			}
			set
			{
				if (value)
				{
					this.Load();
				}
				else
				{
					this.Unload();
				}
			}
		}

		/// <summary>
		/// Holders are only added to this list and never removed.
		/// </summary>
		static private ArrayList ourAllCursors = new ArrayList();

		internal static bool LoadAll()
		{
			bool ok;
			ok = true;
			foreach (Object obj in ourAllCursors)
			{
				CursorHolder holder;
				holder = obj as CursorHolder;
				if (!holder.Load())
				{
					ok = false;
				}
			}
			return ok;
		}

		internal static void UnloadAll()
		{
			foreach (Object obj in ourAllCursors)
			{
				CursorHolder holder;
				holder = obj as CursorHolder;
				holder.Unload();
			}
		}
		
		internal static bool Check()
		{
			bool ok;
			ok = LoadAll();
			UnloadAll();
			return ok;
		}
	}
}
