/*
 * Decodes one price update from a binary stream into a map from record field to value. Read takes
 * a protocol number, the instrument's qualified name, then a run of field entries ended by a 0xff
 * byte. Each entry's index is resolved through MdsKitSupport, and the value is converted by the
 * field's type. Run then passes the filled update to the kit, so Read must come first.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Handler of a Quantum Protocol update. Reads the information of QSWS protocol. 
	/// </summary>
	class QuantumUpdate : AbstractUpdate
	{
		QuantumKit myKit;
		/// <summary>
		/// Keys are record fields plus the qualified-name key; ListDictionary.Add throws on a
		/// duplicate key, so a field repeated in one update, or a second Read on the same instance,
		/// raises an exception.
		/// </summary>
		ListDictionary myMap = new ListDictionary();
		static DateTime JAN_1ST_1970_0_0 = new DateTime(1970, 1, 1);
		/// <summary>
		/// Takes the type of the first non-delete entry; it stays UPDATETYPE_NONE when every entry
		/// is a delete or there are none.
		/// </summary>
		UpdateType myUpdateType = UpdateType.UPDATETYPE_NONE;
		String myQualifiedName;
		/// <summary>
		/// The wire's undefined marker is one above int.MinValue; it is always rewritten to
		/// INT_UNDEFINED (int.MinValue) before use.
		/// </summary>
		const long MDS_UNDEFINED = -2147483647;
		const int  INT_UNDEFINED = -2147483648;

		internal QuantumUpdate(QuantumKit kit)
		{
			myKit = kit;
		}

		/// <summary>
		/// Propagates the content of the update from the incoming stream onto the internal
		/// representation of the update.
		/// <param name="inStream">the incoming stream</param>
		/// </summary>
		public void Read(BinaryReader inStream)
		{
			int protocolNumber = QuantumReader.ReadInt32(inStream);
			// Only versions 2 and 3 are accepted; the layout is the same for both.
			if (protocolNumber != 2 && protocolNumber != 3)
				throw new ServerProblemException("Bad protocol number for the Quantum update");
			myQualifiedName = QuantumReader.ReadString(inStream);
			myMap.Add(MdsRecordFields.QUALIFIED_NAME, myQualifiedName);
			// Each entry is a type byte, an Int32 field index and, unless it is a delete, a value;
			// the loop stops on the 0xff byte.
			for (byte updateTypeByte = inStream.ReadByte(); updateTypeByte != 0xff; updateTypeByte = inStream.ReadByte())
			{
				int fieldIndex = QuantumReader.ReadInt32(inStream);
				UpdateType qfieldUpdateType = (UpdateType) updateTypeByte;
				if (qfieldUpdateType != UpdateType.UPDATETYPE_DELETE && myUpdateType == UpdateType.UPDATETYPE_NONE)
					myUpdateType = qfieldUpdateType;
				RecordField fieldForAspect = MdsKitSupport.GetFieldForAspect(fieldIndex);

				if (fieldForAspect == null)
					throw new ServerProblemException("The server has sent an update for an unknown field.");

				if (fieldForAspect.FieldType == typeof(String))
				{
					// A delete carries no value bytes, so nothing is read and an empty string is
					// stored.
					String s = "";
					if (qfieldUpdateType != UpdateType.UPDATETYPE_DELETE)
						s = QuantumReader.ReadString(inStream);
					myMap.Add(fieldForAspect, s);
				}
				else if (fieldForAspect.FieldType == typeof(DateTime) || fieldForAspect.FieldType == typeof(Date))
				{
					// As with strings, a delete reads nothing and leaves the value undefined.
					long time = INT_UNDEFINED;
					if (qfieldUpdateType != UpdateType.UPDATETYPE_DELETE)
					{
						time = QuantumReader.ReadInt64(inStream);
						if (time == MDS_UNDEFINED)
							time = INT_UNDEFINED;
					}
					if (fieldForAspect.FieldType == typeof(DateTime))
					{
						// The value is seconds since 1970, scaled to ticks: 60 becomes 1970-01-01
						// 00:01:00. Zero counts as undefined here.
						if (time != 0 && time != INT_UNDEFINED)
							myMap.Add(fieldForAspect, new DateTime(JAN_1ST_1970_0_0.Ticks + time * 10000000));
						else
							myMap.Add(fieldForAspect, Value.UndefinedDateTime);
					}
					else if (fieldForAspect.FieldType == typeof(Date))
					{
						// The value is cast to int and divided down to whole days, dropping any
						// remainder: 90000 becomes 1 day, so 1970-01-02. Zero gives 1970-01-01.
						if (time != INT_UNDEFINED)
							myMap.Add(fieldForAspect, new Date(1970, 1, 1) + ((int) time)/(86400));
						else
							myMap.Add(fieldForAspect, Value.UndefinedDate);
					}
				}
				else
				{
					int n = INT_UNDEFINED;
					if (qfieldUpdateType != UpdateType.UPDATETYPE_DELETE)
					{
						n = QuantumReader.ReadInt32(inStream);
						if (n == MDS_UNDEFINED)
							n = INT_UNDEFINED;
					}
					if (fieldForAspect.FieldType == typeof(InstrumentType))
					{
						InstrumentType instrumentType = InstrumentType.UNKNOWN_TYPE;
						// Codes not listed, such as 7, 9, 10 or an undefined value, leave
						// UNKNOWN_TYPE.
						switch (n)
						{
							case 0:
								instrumentType = InstrumentType.INDEX;
								break;
							case 1:
								instrumentType = InstrumentType.INDEXOPTION;
								break;
							case 2:
								instrumentType = InstrumentType.FUTURE;
								break;
							case 3:
								instrumentType = InstrumentType.FUTUREOPTION;
								break;
							case 4:
								instrumentType = InstrumentType.EQUITY;
								break;
							case 5:
								instrumentType = InstrumentType.EQUITYOPTION;
								break;
							case 6:
								instrumentType = InstrumentType.PLATTS;
								break;
							case 8:
								instrumentType = InstrumentType.SPREAD;
								break;
							case 11:
								instrumentType = InstrumentType.CASHFORWARD;
								break;
							case 12:
								instrumentType = InstrumentType.CASH;
								break;
							case 13:
								instrumentType = InstrumentType.CASHBOND;
								break;
							case 14:
								instrumentType = InstrumentType.FXRATE;
								break;
						}
						myMap.Add(fieldForAspect, instrumentType);
					}
					// The wire holds an int for every number; a long field (the volume) keeps it
					// as a long, or the record drops it as a value of the wrong type.
					else if (fieldForAspect.FieldType == typeof(long))
						myMap.Add(fieldForAspect, n == INT_UNDEFINED ? Value.UndefinedLong : n);
					else
						myMap.Add(fieldForAspect, n);
				}
			}
		}

		/// <summary>
		/// Executes a single update for the QuantumKit that this QuantumUpdate
		/// is applied to.
		/// </summary>
		public void Run()
		{
			// The kit receives the whole update; its map and update type come from the earlier
			// Read.
			myKit.DispatchUpdate(this);
		}

		public UpdateType GetUpdateType()
		{
			return myUpdateType;
		}

		public IDictionary Map
		{
			get
			{
				return myMap;
			}
		}

		public String QualifiedName
		{
			get
			{
				return myQualifiedName;
			}
		}
	}
}
