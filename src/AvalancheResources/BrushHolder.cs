/*
 * Wraps a shared solid brush that is chosen by color. Each defined holder keeps one use count on a
 * BrushRecord from BrushRecordCollection.Instance. It gives that count back when the brush is
 * replaced, on Dispose, or in the finalizer. A null brush leaves the holder undefined, so Brush
 * returns null and GdiBrush returns IntPtr.Zero. Any brush other than a SolidBrush is stored as
 * black. Serialization writes a Defined flag and, when set, the color. Deserializing takes a fresh
 * count for that color, so holders with equal colors end up sharing one GDI+ brush and one GDI
 * handle.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace AvalancheResources {
    /// <summary>
    /// BrushHolder holds a Brush without knowing its underlying
    /// type. The only Brushes we are concerned with in Avalanche
    /// are SolidBrushes.
    /// </summary>
    [Serializable] public class BrushHolder : IDisposable,ISerializable {
        /// <summary>
        /// Create undefined BrushHolder
        /// </summary>
        public BrushHolder() {
            myBrushRecord=null;
        }
        /// <summary>
        /// Clone Brush in Brushholder
        /// </summary>
        public BrushHolder(Brush b) {
            if(b == null) {
                myBrushRecord=null;
                return;
            }
            // Only a SolidBrush keeps its color here. Gradient, texture and hatch brushes fall
            // through to black.
            SolidBrush sb=b as SolidBrush;
            if(sb!= null) {
                SetBrush(sb.Color);
            }
            else {
            // default to black
                SetBrush(Color.Black);
            }
            return;
        }

        /// <summary>
        /// Create BrushHolder from known Color
        /// </summary>
        public   BrushHolder(Color c) {
            SetBrush(c);
        }
        /// <summary>
        /// Clone another BrushHolder
        /// </summary>
        public   BrushHolder(BrushHolder other) {
            // A null other throws NullReferenceException on this read. Copying the color rather
            // than the record still gives this holder its own count on the same shared record.
            if(other.myBrushRecord == null) {
                myBrushRecord=null;
                return;
            }
            SetBrush(other.myBrushRecord.Color);
        }

        /// <summary>
        /// Called by the formatter, and it reads the same keys that GetObjectData writes. A record
        /// is only taken when Defined was true.
        /// </summary>
        public BrushHolder(SerializationInfo info,StreamingContext context) {
            bool defined =info.GetBoolean("Defined");
            if(defined) {
                Color c=(Color) info.GetValue("Color",typeof(Color));
                SetBrush(c);
            }
            else {
                myBrushRecord=null;
            }
            
        }

        /// <summary>
        /// Automatically clean up underlying Brush
        /// </summary>
        ~BrushHolder() {
            // Runs on the finalizer thread when Dispose was never called, which is why the
            // collection's methods take a lock. The field is set to null so that a second release
            // of the same count cannot happen.
            if(myBrushRecord!= null) {
                BrushRecordCollection.Instance.ReleaseRecord(myBrushRecord);
                myBrushRecord=null;
            }
        }

        public BrushHolder Clone() {
            return (new BrushHolder(this));
        }
        /// <summary>
        /// After Dispose the field is null, so a later Dispose or the finalizer finds nothing to
        /// release.
        /// </summary>
        public void Dispose() {
            if(myBrushRecord != null) {
                BrushRecordCollection.Instance.ReleaseRecord(myBrushRecord);
                myBrushRecord=null;
            }
        }

        public void GetObjectData(SerializationInfo info,StreamingContext context) {
            bool defined=(myBrushRecord!= null);
            info.AddValue("Defined",defined);
            if(defined) {
                info.AddValue("Color",myBrushRecord.Color);
            }
        }

        public Color Color{
            // Precondition: the holder must be defined. On an undefined holder this getter
            // dereferences a null record.
            get                {return myBrushRecord.Color;}
            set                { SetBrush(value);}
        }

        /// <summary>
        /// Brush accesses brush reference in the BrushHolder
        /// BrushHolder does NOT own the brush.
        /// </summary>
        public Brush Brush {
            get {
                if(myBrushRecord != null) {
                    // Created on first access inside the shared record and handed to every holder
                    // of the same color. Callers must not dispose it.
                    return myBrushRecord.Brush;
                }
                return null;
            }
        }
        public IntPtr  GdiBrush {
            get {
                if(myBrushRecord != null) {
                    // The handle is also created on first use and shared. It stays valid only
                    // while some holder keeps a count on the record.
                    return myBrushRecord.GdiBrush;
                }
                return IntPtr.Zero;
            }
        }
        public void SetBrush(Color c) {
            // The new record is taken before the old one is released, so setting the same color
            // again never frees the shared brush. For example, a count of 1 goes to 2 and back to
            // 1, instead of dropping to 0, disposing the brush and building it again.
            BrushRecord old=myBrushRecord;
            myBrushRecord=BrushRecordCollection.Instance.GetRecord(c);
            if(old != null) {
                BrushRecordCollection.Instance.ReleaseRecord(old);
            }
        }
        public void SetBrush(Brush b) {
            if(b == null) {
                // Setting a null brush returns this holder's count and leaves it undefined, just
                // as the default constructor does.
                if(myBrushRecord != null) {
                    BrushRecordCollection.Instance.ReleaseRecord(myBrushRecord);
                }
                myBrushRecord=null;
                return;
            }

            SolidBrush sb=b as SolidBrush;
            if(sb!= null) {
                SetBrush(sb.Color);
            }
            else {
                // Any brush that is not a SolidBrush becomes black, as in the constructor that
                // takes a Brush.
                SetBrush(Color.Black);
            }
        }

        // Private attributes
        private BrushRecord myBrushRecord=null;


    }
}
