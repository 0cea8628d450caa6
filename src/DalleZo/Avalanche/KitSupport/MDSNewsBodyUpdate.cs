/*
 * Abstract event-argument base for a news story body update: subclasses fill the protected story
 * ID, text and incremental and final flags in Read from a binary stream, and the getters expose
 * them read-only.
 */
using System;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;

namespace DalleZo.Avalanche.KitSupport
{
	public abstract class MDSNewsBodyUpdate : EventArgs, AbstractUpdate {
		protected UniqueNewsStoryID myStoryID;

		protected string myText;

		protected bool myIsIncremental;

		protected bool myIsFinal;

		public abstract void Read(System.IO.BinaryReader inStream);

		public abstract void Run();

		public NewsStoryID ID {
			get {
				return myStoryID;
			}
		}

		public string Text {
			get {
				return myText;
			}
		}

		public bool IsIncremental {
			get {
				return myIsIncremental;
			}
		}

		public bool IsFinal {
			get {
				return myIsFinal;
			}
		}
	}
}
