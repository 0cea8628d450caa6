///////////////////////////////////////////////////////////////////////////////
///// Legacy Binary Templates converted to C#
///////////////////////////////////////////////////////////////////////////////

using System;
using System.IO;
using System.Linq;
using System.Text;
using DalleZo.Avalanche.TimeSeriesSuite;

using real = System.Double;
using int8 = System.SByte;
using int16 = System.Int16;
using int32 = System.Int32;
using uint8 = System.Byte;
using uint16 = System.UInt16;
using uint32 = System.UInt32;

namespace DataExport
{
    //======================================
    // HISTTICK_T Type
    class histtick_t : IBinaryBuffer
    {
        /// <summary>
        /// These classes are fixed-size record layouts for a legacy binary chart format, and each
        /// record class reads and writes its fields in declaration order with BinaryReader and
        /// BinaryWriter, so a record takes SIZEOF bytes in little-endian order. Bar, tick and
        /// volume/open-interest records come in 16-bit forms and wider 32-bit "l" forms. chart_head
        /// combines session, trade_times, head_cont and specs into a 144-byte file header, and
        /// specs lets one 8-byte contract-spec area be viewed through several alternative layouts.
        /// LegacyFormat.Export builds the file name and period letter from the configuration and
        /// snapshot, then fills a chart_head whose record length depends on the period, the VOI
        /// aspect and the 32-to-16 flag.
        /// </summary>
        public const int SIZEOF = 6;

        public uint16 date = 0;        //* Date in MS-DOS Date format */
        public uint16 time = 0;        //* Time in TimeDate format */
        public uint16 tick = 0;        //* Number of ticks from last record */

        public int SizeOf() { return SIZEOF; }

        /// <summary>
        /// Three ushorts of two bytes each make up SIZEOF 6, and WriteTo must keep this same order
        /// for the bytes to round-trip.
        /// </summary>
        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            time = r.ReadUInt16();
            tick = r.ReadUInt16();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(time);
            w.Write(tick);
        }
    };

    //======================================
    // HISTVAR_T Type
    class histvar_t : IBinaryBuffer
    {
        /// <summary>
        /// 12 is six 2-byte fields. Every price is a 16-bit unsigned value, which is why
        /// LegacyConvert32to16 selects this layout over lhistvar_t.
        /// </summary>
        public const int SIZEOF = 12;

        public uint16 date = 0;     // Date in MS-DOS Date format
        public uint16 time = 0;     //* Time in TimeDate format */
        public uint16 open = 0;        //* Open of bar */
        public uint16 high = 0;        //* High of bar */
        public uint16 low = 0;         //* Low of bar */
        public uint16 last = 0;        //* Last of bar */

        public int SizeOf() { return SIZEOF; }

        /// <summary>
        /// The order date, time, open, high, low, last is the on-disk order, so ReadFrom and
        /// WriteTo must always be changed together.
        /// </summary>
        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            time = r.ReadUInt16();
            open = r.ReadUInt16();
            high = r.ReadUInt16();
            low = r.ReadUInt16();
            last = r.ReadUInt16();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(time);
            w.Write(open);
            w.Write(high);
            w.Write(low);
            w.Write(last);
        }
    };

    //======================================
    // HISTDWM_T Type
    class histdwm_t : IBinaryBuffer
    {
        /// <summary>
        /// 10 is five 2-byte fields, the same as histvar_t without the time field.
        /// </summary>
        public const int SIZEOF = 10;

        public uint16 date = 0;     //* Date in MS-DOS Date format */
        public uint16 open = 0;        //* Open of bar */
        public uint16 high = 0;        //* High of bar */
        public uint16 low = 0;         //* Low of bar */
        public uint16 last = 0;        //* Last of bar */

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            open = r.ReadUInt16();
            high = r.ReadUInt16();
            low = r.ReadUInt16();
            last = r.ReadUInt16();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(open);
            w.Write(high);
            w.Write(low);
            w.Write(last);
        }
    };

    //======================================
    // HISTVOI_T Type
    class histvoi_t : IBinaryBuffer
    {
        /// <summary>
        /// 7 is three ushorts plus one signed byte, so this record has an odd length with no
        /// padding.
        /// </summary>
        public const int SIZEOF = 7;

        public uint16 date = 0;       //* Date in MS-DOS Date format */
        public uint16 vol = 0;         //* Cumulative volume */
        public uint16 oi = 0;          //* Cumulative open interest */
        public int8 frac;           //* Fracional part of cumulative open interest */

        /// <summary>
        /// This returns the literal 7 rather than SIZEOF, so both must be kept equal by hand.
        /// </summary>
        public int SizeOf() { return 7; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            vol = r.ReadUInt16();
            oi = r.ReadUInt16();
            // frac is read as a signed byte, so a stored byte above 127 comes back negative, for
            // example 200 reads as -56.
            frac = r.ReadSByte();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(vol);
            w.Write(oi);
            w.Write(frac);
        }
    };

    //======================================
    // LHISTTICK_T Type
    class lhisttick_t : IBinaryBuffer
    {
        /// <summary>
        /// 8 is two ushorts plus a 4-byte signed tick count, which is twice as wide as the tick
        /// field in histtick_t.
        /// </summary>
        public const int SIZEOF = 8;

        public uint16 date = 0;        //* Date in MS-DOS Date format */
        public uint16 time = 0;        //* Time in TimeDate format */
        public int32 tick = 0;         //* Number of ticks from last record */

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            time = r.ReadUInt16();
            tick = r.ReadInt32();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(time);
            w.Write(tick);
        }
    };


    //======================================
    // LHISTVAR_T Type
    class lhistvar_t : IBinaryBuffer
    {
        /// <summary>
        /// 20 is 2 + 2 for date and time plus four 4-byte signed prices.
        /// </summary>
        public const int SIZEOF = 20;

        public uint16 date = 0;        //* Date in MS-DOS Date format */
        public uint16 time = 0;        //* Time in TimeDate format */
        public int32 open = 0;         //* Open of bar */
        public int32 high = 0;         //* High of bar */
        public int32 low = 0;          //* Low of bar */
        public int32 last = 0;         //* Last of bar */

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            time = r.ReadUInt16();
            open = r.ReadInt32();
            high = r.ReadInt32();
            low = r.ReadInt32();
            last = r.ReadInt32();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(time);
            w.Write(open);
            w.Write(high);
            w.Write(low);
            w.Write(last);
        }
    };

    //======================================
    // LHISTDWM_T Type

    class lhistdwm_t : IBinaryBuffer
    {
        /// <summary>
        /// 18 is a 2-byte date plus four 4-byte prices.
        /// </summary>
        public const int SIZEOF = 18;

        public uint16 date = 0;        //* Date in MS-DOS Date format */
        public int32 open = 0;         //* Open of bar */
        public int32 high = 0;         //* High of bar */
        public int32 low = 0;          //* Low of bar */
        public int32 last = 0;         //* Last of bar */

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            open = r.ReadInt32();
            high = r.ReadInt32();
            low = r.ReadInt32();
            last = r.ReadInt32();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(open);
            w.Write(high);
            w.Write(low);
            w.Write(last);
        }
    };

    //======================================
    // LHISTVOI_T Type
    class lhistvoi_t : IBinaryBuffer
    {
        /// <summary>
        /// 10 is a 2-byte date plus two 4-byte counts. Export uses this size as the record length
        /// whenever the VOI aspect is chosen.
        /// </summary>
        public const int SIZEOF = 10;

        public uint16 date = 0;        //* Date in MS-DOS Date format */
        public int32 vol = 0;          //* Cumulative volume */
        public int32 oi = 0;           //* Cumulative open interest */

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            date = r.ReadUInt16();
            vol = r.ReadInt32();
            oi = r.ReadInt32();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(date);
            w.Write(vol);
            w.Write(oi);
        }
    };

    //////////////////////////////////////////////////
    // PRIMARY FILES
    //////////////////////////////////////////////////

    //+++++++++++++++++++++++++++++++
    // CONTINUATION HEADER STRUCTURES

    class index_spec : IBinaryBuffer
    {
        /// <summary>
        /// The eight bytes are kept raw and are never interpreted.
        /// </summary>
        public const int SIZEOF = 8;

        public byte[] filler = new byte[8];

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            // ReadBytes returns fewer than 8 bytes at the end of the stream, and WriteTo then
            // writes only that shorter array.
            filler = r.ReadBytes(8);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(filler);
        }
    };

    /// <summary>
    /// This is one of the alternative 8-byte layouts that specs can lay over the same spec bytes.
    /// </summary>
    class fut_spec : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        public byte year = 0;
        public byte month = 0;
        /// <summary>
        /// Write(byte[]) writes the whole array, so replacing filler with an array of another
        /// length changes the record size away from SIZEOF.
        /// </summary>
        public byte[] filler = new byte[6];

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            year = r.ReadByte();
            month = r.ReadByte();
            filler = r.ReadBytes(6);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(year);
            w.Write(month);
            w.Write(filler);
        }
    };

    class opt_spec : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        public byte year = 0;
        public byte month = 0;
        public byte under_year = 0;
        public byte under_month = 0;
        /// <summary>
        /// The strike is stored as two separate bytes, and nothing shown here combines them into a
        /// number.
        /// </summary>
        public byte strike_hi = 0;
        public byte strike_lo = 0;
        public byte[] filler = new byte[2];

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            year = r.ReadByte();
            month = r.ReadByte();
            under_year = r.ReadByte();
            under_month = r.ReadByte();
            strike_hi = r.ReadByte();
            strike_lo = r.ReadByte();
            filler = r.ReadBytes(2);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(year);
            w.Write(month);
            w.Write(under_year);
            w.Write(under_month);
            w.Write(strike_hi);
            w.Write(strike_lo);
            w.Write(filler);
        }
    };

    class syn_spec : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        public byte[] name = new byte[6];
        public byte[] filler = new byte[2];

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            name = r.ReadBytes(6);
            filler = r.ReadBytes(2);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(name);
            w.Write(filler);
        }
    };

    class ts_spec : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        public byte term_hi = 0;
        public byte term_lo = 0;
        /// <summary>
        /// bank_num is one little-endian ushort, while term is split into two separate hi/lo bytes
        /// that are written in field order.
        /// </summary>
        public ushort bank_num = 0;
        public byte[] filler = new byte[4];

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            term_hi = r.ReadByte();
            term_lo = r.ReadByte();
            bank_num = r.ReadUInt16();
            filler = r.ReadBytes(4);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(term_hi);
            w.Write(term_lo);
            w.Write(bank_num);
            w.Write(filler);
        }
    };

    class csh_spec : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        /// <summary>
        /// descrip and supplr are 2-byte little-endian values, and they bracket the two single term
        /// bytes.
        /// </summary>
        public ushort descrip = 0;
        public byte term_hi = 0;
        public byte term_lo = 0;
        public ushort supplr = 0;
        public byte[] filler = new byte[2];

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            descrip = r.ReadUInt16();
            term_hi = r.ReadByte();
            term_lo = r.ReadByte();
            supplr = r.ReadUInt16();
            filler = r.ReadBytes(2);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(descrip);
            w.Write(term_hi);
            w.Write(term_lo);
            w.Write(supplr);
            w.Write(filler);
        }
    };

    class cbp_spec : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        /// <summary>
        /// Six single bytes followed by a 2-byte supplr fill all eight bytes, so this layout has no
        /// filler.
        /// </summary>
        public byte coupon_hi = 0;
        public byte coupon_lo = 0;
        public byte mat_hi = 0;
        public byte mat_lo = 0;
        public byte issue_hi = 0;
        public byte issue_lo = 0;
        public ushort supplr = 0;

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            coupon_hi = r.ReadByte();
            coupon_lo = r.ReadByte();
            mat_hi = r.ReadByte();
            mat_lo = r.ReadByte();
            issue_hi = r.ReadByte();
            issue_lo = r.ReadByte();
            supplr = r.ReadUInt16();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(coupon_hi);
            w.Write(coupon_lo);
            w.Write(mat_hi);
            w.Write(mat_lo);
            w.Write(issue_hi);
            w.Write(issue_lo);
            w.Write(supplr);
        }
    };

    class fx_spec : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        /// <summary>
        /// The currency is two raw bytes that are copied as-is with no text decoding.
        /// </summary>
        public byte[] currency = new byte[2];
        public byte bank_hi = 0;
        public byte bank_lo = 0;
        public byte term_hi = 0;
        public byte term_lo = 0;
        public byte[] filler = new byte[2];

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            currency = r.ReadBytes(2);
            bank_hi = r.ReadByte();
            bank_lo = r.ReadByte();
            term_hi = r.ReadByte();
            term_lo = r.ReadByte();
            filler = r.ReadBytes(2);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(currency);
            w.Write(bank_hi);
            w.Write(bank_lo);
            w.Write(term_hi);
            w.Write(term_lo);
            w.Write(filler);
        }
    };

    /// <summary>
    /// Acts like a union over an 8-byte area. myData holds the raw bytes, and each typed property
    /// (fut, opt, syn, ts, csh, cbp, fx) decodes those bytes into one live view object. Only one
    /// view exists at a time, and changes made through it reach myData only when the view is
    /// flushed.
    /// </summary>
    class specs : IBinaryBuffer
    {
        public const int SIZEOF = 8;

        private byte[] myData = new byte[8];
        /// <summary>
        /// dat returns the array as it stood at the last flush, so changes made through a view
        /// since then are not visible here until another view is requested or WriteTo runs.
        /// </summary>
        public byte[] dat {
            get {return myData;}
        }

        /// <summary>
        /// This holds the current typed view, or null when the raw bytes have no view decoded from
        /// them.
        /// </summary>
        IBinaryBuffer myLastObj = null;

        public fut_spec fut {
            get {
                // On a type change, the old view is serialized back into myData and a new view is
                // decoded from it. For example, setting fut.year = 5 and then reading opt gives
                // opt.year == 5, because both layouts begin with the year byte.
                if (!(myLastObj is fut_spec)) {
                    lastObjToData();
                    myLastObj = new fut_spec(); 
                    dataToLastObj();
                }
                // While the view type stays the same, the same instance is returned, so changes
                // made through repeated fut accesses add up.
                return myLastObj as fut_spec;
            }
        }
        public opt_spec opt
        {
            get
            {
                if (!(myLastObj is opt_spec))
                {
                    lastObjToData();
                    myLastObj = new opt_spec();
                    dataToLastObj();
                }
                return myLastObj as opt_spec;
            }
        }
        public syn_spec syn
        {
            get
            {
                if (!(myLastObj is syn_spec))
                {
                    lastObjToData();
                    myLastObj = new syn_spec();
                    dataToLastObj();
                }
                return myLastObj as syn_spec;
            }
        }
        public ts_spec ts
        {
            get
            {
                if (!(myLastObj is ts_spec))
                {
                    lastObjToData();
                    myLastObj = new ts_spec();
                    dataToLastObj();
                }
                return myLastObj as ts_spec;
            }
        }
        public csh_spec csh
        {
            get
            {
                if (!(myLastObj is csh_spec))
                {
                    lastObjToData();
                    myLastObj = new csh_spec();
                    dataToLastObj();
                }
                return myLastObj as csh_spec;
            }
        }
        public cbp_spec cbp
        {
            get
            {
                if (!(myLastObj is cbp_spec))
                {
                    lastObjToData();
                    myLastObj = new cbp_spec();
                    dataToLastObj();
                }
                return myLastObj as cbp_spec;
            }
        }
        public fx_spec fx
        {
            get
            {
                if (!(myLastObj is fx_spec))
                {
                    lastObjToData();
                    myLastObj = new fx_spec();
                    dataToLastObj();
                }
                return myLastObj as fx_spec;
            }
        }

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            // The view is cleared before the bytes are replaced, so the next getter or WriteTo
            // will not flush an old view over the newly read data.
            myLastObj = null;
            myData = r.ReadBytes(8);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            // The live view is flushed first, so edits made through a typed property are the bytes
            // that get written.
            lastObjToData();
            w.Write(myData);
        }

        /// <summary>
        /// The view is serialized into a new array. Every spec layout writes eight bytes, so myData
        /// keeps its 8-byte size unless a view's byte arrays were resized.
        /// </summary>
        void lastObjToData()
        {
            if (myLastObj == null) return;
            MemoryStream mem = new MemoryStream(SIZEOF);
            BinaryWriter wrt = new BinaryWriter(mem);
            myLastObj.WriteTo(wrt);
            // Closing the writer flushes it into the stream, and MemoryStream.ToArray still works
            // after the stream is closed.
            wrt.Close();
            myData = mem.ToArray();
        }
        void dataToLastObj()
        {
            // A null view means there is nothing to decode. Every getter sets a new view before
            // calling this method, so in practice the early return does not apply here.
            if (myLastObj == null) return;
            MemoryStream mem = new MemoryStream(myData);
            BinaryReader rdr = new BinaryReader(mem);
            myLastObj.ReadFrom(rdr);
            rdr.Close();
        }
    };
    //+++++++++++++++++++++++++
    // CONTRACT RECORD STRUCTURE
    class head_cont : IBinaryBuffer
    {
        /// <summary>
        /// 20 is 4 symbol bytes + 1 type + 8 spec + 1 exch + 1 frac + 1 pricex + 2 min_fluct + 2
        /// factor.
        /// </summary>
        public const int SIZEOF = 20;

        /// <summary>
        /// Exactly four bytes are written whatever the array's length, so the array must stay four
        /// long to keep the record at 20 bytes.
        /// </summary>
        public byte[] sym = new byte[4];     //* The symbol, chars then pads */
        public byte sym_type = 0;   //* The symbol type */
        /// <summary>
        /// The 8-byte spec area sits at offset 5 within the record and goes through specs, so
        /// reading it discards any typed view left from before.
        /// </summary>
        public specs spec = new specs();    //* The contract specifications */
        public byte exch = 0;       //* The exchange */
        public byte frac = 0;       //* The price fraction denominator */
        public sbyte pricex = 0;     //* The number of digits in price */
        public ushort min_fluct = 0;    //* Minimum fluctuaion as a ushort */
        public short factor = 0;     //* Conversion factor to 1 point */

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            sym = r.ReadBytes(4);
            sym_type = r.ReadByte();
            spec.ReadFrom(r);
            exch = r.ReadByte();
            frac = r.ReadByte();
            // pricex is signed. Export stores it as the negated number of decimals, so a negative
            // value here means a scale down by a power of ten.
            pricex = r.ReadSByte();
            min_fluct = r.ReadUInt16();
            factor = r.ReadInt16();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(sym);
            w.Write(sym_type);
            spec.WriteTo(w);
            w.Write(exch);
            w.Write(frac);
            w.Write(pricex);
            w.Write(min_fluct);
            w.Write(factor);
        }
    };

    //+++++++++++++++++++++++++
    // CHART HEADER STRUCTURES

    class session : IBinaryBuffer
    {
        /// <summary>
        /// 5 is one mask byte plus two 2-byte times, so the times are not 2-byte aligned.
        /// </summary>
        public const int SIZEOF = 5;

        public byte daymap = 0;     //* The days of week mask */
        public ushort start = 0;       //* The start time */
        public ushort end = 0;         //* The end time */

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            daymap = r.ReadByte();
            start = r.ReadUInt16();
            end = r.ReadUInt16();
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(daymap);
            w.Write(start);
            w.Write(end);
        }
    };

    class trade_times: IBinaryBuffer
    {
        public const int SIZEOF = 20;

        /// <summary>
        /// There are always four slots, giving 4 × 5 = 20 bytes. The entries are created up front
        /// because ReadFrom fills existing objects rather than making new ones.
        /// </summary>
        public session[] sess = new session[] { new session(), new session(), new session(), new session() };

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            // The loop runs a fixed four times, so sess must hold at least four non-null sessions,
            // even when fewer trading sessions are in use.
            for (int i = 0; i < 4; ++i)
                sess[i].ReadFrom(r);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            for (int i = 0; i < 4; ++i)
                sess[i].WriteTo(w);
        }
    };

    class chart_head : IBinaryBuffer
    {
        /// <summary>
        /// The scalar fields take 36 bytes and times takes 20, so cont begins at offset 56. The
        /// three 20-byte contract records bring this to 116, and the 28-byte desc brings it to 144.
        /// </summary>
        public const int SIZEOF = 144;

        public ushort zeroes = 0;           /* Must be equal 0 */
        public ushort len = 0;              /* Header size (length from the beginning) */
        /// <summary>
        /// Export sets this to 56, which matches where cont falls after the 36 scalar bytes and the
        /// 20-byte times.
        /// </summary>
        public ushort cont_off = 0;         /* The offset from zeroes to the first contract record */
        public byte nconts = 0;           /* The count of defined contrats */
        public ushort study_off = 0;        /* The offset from zeroes to the study buffer */
        public byte nstudies = 0;         /* The count of used study buffer bytes */
        public byte study_type = 0;       /* The chart type */
        public byte rec_len = 0;          /* The record length */
        /// <summary>
        /// This holds exactly 13 bytes. Export fills it through stringToFixedLengthByteArray, which
        /// truncates or zero-pads the name to that length.
        /// </summary>
        public byte[] file_name = new byte[13];    /* The file name */
        public byte type = 0;             /* The time period */
        public byte mins = 0;             /* The minutes period */
        public byte frac = 0;             /* The price mantissa denominator */
        /// <summary>
        /// The sign matters here: Export stores minus the number of decimal places, for example -2
        /// for prices with two decimals.
        /// </summary>
        public sbyte pricex = 0;           /* The double to price conversion coefficient */
        public byte filler = 0;           /* Reserved */
        public ushort flags = 0;            /* The internal flags */
        public short time_zone = 0;         /* The local time zone offset in minutes from GMT */
        public ushort exp_date = 0;         /* Expiration date packed in ushort */
        public trade_times times = new trade_times(); /* The maximum four distinct trade sessions */
        public head_cont cont = new head_cont();      /* The contract definition */
        public head_cont cont2 = new head_cont();     /* The unused contract definitions */
        public head_cont cont3 = new head_cont();     /* The unused contract definitions */
        public byte[] desc = new byte[28];        /* The unused data present in old V format */ 

        public int SizeOf() { return SIZEOF; }

        public void ReadFrom(System.IO.BinaryReader r)
        {
            zeroes = r.ReadUInt16();
            len = r.ReadUInt16();
            cont_off = r.ReadUInt16();
            nconts = r.ReadByte();
            study_off = r.ReadUInt16();
            nstudies = r.ReadByte();
            study_type = r.ReadByte();
            rec_len = r.ReadByte();
            file_name = r.ReadBytes(13);
            type = r.ReadByte();
            mins = r.ReadByte();
            frac = r.ReadByte();
            pricex = r.ReadSByte();
            filler = r.ReadByte();
            flags = r.ReadUInt16();
            time_zone = r.ReadInt16();
            exp_date = r.ReadUInt16();
            times.ReadFrom(r);
            // The three contract records are read one after another with the same 20-byte layout,
            // even though only cont is described as in use.
            cont.ReadFrom(r);
            cont2.ReadFrom(r);
            cont3.ReadFrom(r);
            desc = r.ReadBytes(28);
        }

        public void WriteTo(System.IO.BinaryWriter w)
        {
            w.Write(zeroes);
            w.Write(len);
            w.Write(cont_off);
            w.Write(nconts);
            w.Write(study_off);
            w.Write(nstudies);
            w.Write(study_type);
            w.Write(rec_len);
            w.Write(file_name);
            w.Write(type);
            w.Write(mins);
            w.Write(frac);
            w.Write(pricex);
            w.Write(filler);
            w.Write(flags);
            w.Write(time_zone);
            w.Write(exp_date);
            times.WriteTo(w);
            cont.WriteTo(w);
            cont2.WriteTo(w);
            cont3.WriteTo(w);
            w.Write(desc);
        }
    }
    ;
}

namespace DataExport
{
    /// <summary>
    /// This builds the legacy-format header from a snapshot and the export configuration, using the
    /// record types declared above.
    /// </summary>
    public class LegacyFormat
    {
        /// <summary>
        /// Works in this order: symbol and period letter, then file name, then header sizes, then
        /// record length, then the rounded header length, then the remaining header fields. It
        /// reports progress only through the info callback.
        /// </summary>
        public static void Export(ConfigurationRecord cfg, TimeSeriesSnapshot snapshot, InfoCallback info)
        {
            // Determine file name
            string dstDir = cfg.OutputPath;

            // A leading '%' marks a continuation series. It is removed from the name and forces
            // the period letter 'P' whatever TimePeriod is.
            string sym = snapshot.SymbolName.ToString().ToUpper();
            bool isContinuation = sym.StartsWith("%");
            if (isContinuation)
                sym = sym.Substring(1);

            // Any TimePeriod not listed falls back to 'D', so period is always one of T, V, D, W,
            // M or P.
            char period;
            if (isContinuation)
                period = 'P';
            else if (cfg.TimePeriod == TimePeriod.Tick)
                period = 'T';
            else if (cfg.TimePeriod == TimePeriod.IntraDay)
                period = 'V';
            else if (cfg.TimePeriod == TimePeriod.Daily)
                period = 'D';
            else if (cfg.TimePeriod == TimePeriod.Weekly)
                period = 'W';
            else if (cfg.TimePeriod == TimePeriod.Monthly)
                period = 'M';
            else
                period = 'D';

            // Every '?' in the configured extension is replaced with the period letter. For
            // example, a hypothetical "X?" becomes "XD" for daily data, and the file is then
            // "SYMBOL.XD".
            string ext = cfg.ExportFormat.FileExtension.Replace('?', period);
            string fileNameOnly = sym + "." + ext;

            info("Exporting to: " + fileNameOnly);

            // Prepare header
            chart_head hdr = new chart_head();
            // The header length starts at the full 144-byte structure, and the study buffer is
            // placed right after it.
            hdr.len = chart_head.SIZEOF;
            hdr.cont_off = 56;
            hdr.nconts = 1;
            hdr.study_off = chart_head.SIZEOF;

            bool useVOI = cfg.LegacyAspect == ELegacyDataAspect.VOI;
            bool V32to16 = cfg.LegacyConvert32to16;

            // With VOI the record length is 10 whatever the period or the 32-to-16 flag. Otherwise
            // every period letter is covered by a case, so rec_len is never left at 0 when the
            // modulo below divides by it.
            if (useVOI)
                hdr.rec_len = lhistvoi_t.SIZEOF;
            else
                switch (period)
                {
                    case 'T':
                        hdr.rec_len = (byte)(V32to16 ? histtick_t.SIZEOF : lhisttick_t.SIZEOF);
                        break;
                    case 'V':
                        hdr.rec_len = (byte)(V32to16 ? histvar_t.SIZEOF : lhistvar_t.SIZEOF);
                        break;
                    case 'D':
                    case 'M':
                    case 'P':
                    case 'W':
                        hdr.rec_len = (byte)(V32to16 ? histdwm_t.SIZEOF : lhistdwm_t.SIZEOF);
                        break;
                }

            // Rounds len up to a whole number of records. With rec_len 20: 144 + 19 = 163, 163 %
            // 20 = 3, giving 160. With rec_len 10 the result is 150. With rec_len 6, 8, 12 or 18,
            // 144 is already a multiple, so it stays 144. study_off remains 144 in every case.
            hdr.len += (byte)(hdr.rec_len - 1);
            hdr.len -= (byte)(hdr.len % hdr.rec_len);

            // The name is ASCII-encoded and fitted to 13 bytes. Names shorter than 13 are
            // zero-padded, and longer ones are cut with no terminating zero.
            hdr.file_name = stringToFixedLengthByteArray(fileNameOnly, hdr.file_name.Length);
            hdr.type = charToByte(period);

            // Only intraday data gets a one-minute period. For every other period, mins stays 0.
            if (period == 'V')    // intraday
                hdr.mins = 1;

            hdr.frac = 0;    // not used
            hdr.pricex = (sbyte)(-snapshot.FormatDefinition.NumDecimals);
            hdr.flags = 0;

            // The offset from UTC is taken at the current time rather than at the data's dates,
            // and rounded to whole minutes, for example UTC+05:30 gives 330.
            hdr.time_zone = (short)(Math.Round(snapshot.GetOffsetFromUTC(DateTime.Now).TotalMinutes));

            info("*** Legacy format implementation is not completed *** - to be continued...");
        }



        /// <summary>
        /// Always returns exactly len bytes. Encoding.ASCII turns each non-ASCII character into
        /// '?', and an empty string gives len zero bytes.
        /// </summary>
        static byte[] stringToFixedLengthByteArray(string s, int len)
        {
            byte[] ret = new byte[len];
            byte[] str = Encoding.ASCII.GetBytes(s);
            for (int i = 0; i < len; ++i)
            {
                ret[i] = i < str.Length ? str[i] : (byte)0;
            }
            return ret;
        }
        static byte charToByte(char ch)
        {
            // Encoding.ASCII gives one byte for a single char, and a non-ASCII char becomes '?'.
            // The period letters used here are all plain ASCII.
            return Encoding.ASCII.GetBytes(new char[] { ch })[0];
        }
    }
}
