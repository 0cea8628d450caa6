/*
 * Wraps a Pen whose record is obtained from a shared PenRecordCollection by a PenKey of color and
 * width. Every access to the collection is made under a lock on its instance. Each record a holder
 * obtains is passed back through ReleaseRecord when it is replaced, on Dispose, or in the
 * finalizer. Serialization stores only a defined flag and the key, and deserialization obtains the
 * record again from the collection.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace AvalancheResources
{
	[Serializable]
	public class PenHolder : IDisposable, ISerializable
	{
		private PenRecord myPenRecord;
		
		public PenHolder()
		{
			myPenRecord = null;
		}
		
		public PenHolder(Color c)
		{
			SetPen(new PenKey(c));
		}
		
		public PenHolder(Color c, int width)
		{
			SetPen(new PenKey(c, width));
		}
		
		public PenHolder(Pen p)
		{
			if (p == null)
			{
				myPenRecord = null;
			}
			else
			{
				SetPen(new PenKey(p));
			}
		}
		
		public PenHolder(PenHolder other)
		{
			if (other.myPenRecord == null)
			{
				myPenRecord = null;
			}
			else
			{
				// A copy gets its own record from the key instead of sharing the other holder's
				// reference, so each holder releases only what it obtained.
				SetPen(other.myPenRecord.myKey);
			}
		}
		
		public PenHolder(SerializationInfo info, StreamingContext context)
		{
			bool defined;
			defined = info.GetBoolean("Defined");
			if (defined)
			{
				PenKey penKey;

				penKey = (PenKey) info.GetValue("Pen", typeof(PenKey));

				lock (PenRecordCollection.Instance)
				{
					myPenRecord = PenRecordCollection.Instance.GetRecord(penKey);
				}
			}
			else
			{
				myPenRecord = null;
			}
		}
		
		~PenHolder()
		{
			if (myPenRecord != null)
			{
				lock (PenRecordCollection.Instance)
				{
					PenRecordCollection.Instance.ReleaseRecord(myPenRecord);
				}
				myPenRecord = null;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (myPenRecord != null)
			{
				lock (PenRecordCollection.Instance)
				{
					PenRecordCollection.Instance.ReleaseRecord(myPenRecord);
				}
				// Clearing the field stops a later Dispose or the finalizer from releasing the
				// record a second time.
				myPenRecord = null;
			}
		}

		#endregion
		
		public PenHolder Clone()
		{
			return new PenHolder(this);
		}

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			bool defined;
			defined = myPenRecord != null;
			info.AddValue("Defined", defined);
			if (defined)
			{
				// Only the key is written; on deserialization the record is looked up again from
				// it.
				info.AddValue("Pen", myPenRecord.myKey);
			}
		}

		#endregion
		
		public Pen Pen
		{
			get
			{
				if (myPenRecord != null)
				{
					return myPenRecord.Pen;
				}
				else
				{
					return null;
				}
			}
			set
			{
				if (value == null)
				{
					if (myPenRecord != null)
					{
						lock (PenRecordCollection.Instance)
						{
							PenRecordCollection.Instance.ReleaseRecord(myPenRecord);
						}
					}
					myPenRecord = null;
				}
				else
				{					
					SetPen(new PenKey(value));
				}
			}
		}
		
		public IntPtr GdiPen
		{
			get
			{
				if (myPenRecord != null)
				{
					return myPenRecord.GdiPen;
				}
				else
				{
					// IntPtr.Zero stands for no pen.
					return IntPtr.Zero;
				}
			}
		}

		public Color Color
		{
			get
			{
				return myPenRecord.myKey.Color;
			}
			set
			{
                PenKey penKey;

                if (myPenRecord != null)
                {
                    // The current width is kept; with no record, the PenKey(Color) constructor
                    // supplies the width.
                    penKey = new PenKey(value, myPenRecord.myKey.Width);
                    SetPen(penKey);
                }
                else
                {
                    penKey = new PenKey(value);
                    SetPen(penKey);
                }
			}
		}

		public int Width
		{
			get
			{
				return myPenRecord.myKey.Width;
			}
			set
			{
				PenKey penKey;
				penKey = new PenKey(myPenRecord.myKey.Color, value);
				SetPen(penKey);
			}
		}
		private void SetPen(PenKey key)
		{
			PenRecord oldRecord;
			oldRecord = myPenRecord;
			lock (PenRecordCollection.Instance)
			{
				// The new record is obtained before the old one is released, both under one lock,
				// so setting a key equal to the current one looks it up while the old record is
				// still held.
				myPenRecord = PenRecordCollection.Instance.GetRecord(key);
				if (oldRecord != null)
				{
					PenRecordCollection.Instance.ReleaseRecord(oldRecord);
				}
			}
		}

	}
}
