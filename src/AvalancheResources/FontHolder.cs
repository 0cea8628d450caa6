/*
 * Shares fonts the same way the brush holder shares brushes, but chooses them by FontKey (family
 * name, size and style). Every constructor and every public SetFont overload goes through
 * SetFont(FontKey). That method takes a count on the record for the new key from
 * FontRecordCollection.Instance before it releases the old record. Dispose and the finalizer
 * return the count. An undefined holder yields a null Font and IntPtr.Zero for GdiFont.
 * Serialization stores a Defined flag and the FontKey struct. Deserializing takes a fresh count on
 * the matching record.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace AvalancheResources
{
	[Serializable] public class FontHolder:IDisposable,ISerializable{
        #region Constructors
        /// <summary>
        /// Create undefined FontHolder, Font contains Null
        /// </summary>
        public FontHolder(){
            myFontRecord=null;
        }
        /// <summary>
        /// Create a FontHolder with this name
        /// </summary>
        public FontHolder(string fontFamilyName,float fontSize,FontStyle fontStyle) {
            SetFont(fontFamilyName,fontSize,fontStyle);
        }
        /// <summary>
        /// Create a FontHolder from a known Font
        /// </summary>
        public FontHolder(Font templateFont) {
            SetFont(templateFont);
        }
        /// <summary>
        /// Create copy with style change
        /// </summary>
        public FontHolder(Font templateFont,FontStyle style) {
            SetFont(templateFont,style);
        }
        /// <summary>
        /// Clone another FontHolder
        /// </summary>
        public FontHolder(FontHolder other) {
            // A null other throws NullReferenceException here. An undefined source gives an
            // undefined copy.
            FontRecord rec=other.myFontRecord;
            if(rec == null) {
                myFontRecord=null;
                return;
            }
            // The copy is made from the key, not the record, so the new holder takes its own count
            // on the same shared record.
            SetFont(rec.myKey);
        }
        public FontHolder(SerializationInfo info,StreamingContext context) {
            bool defined=info.GetBoolean("Defined");
            if(defined) {
                FontKey key=(FontKey) info.GetValue("FontKey",typeof(FontKey));
                SetFont(key);
            }
            else {
                myFontRecord=null;
            }
        }
        #endregion 
        public void GetObjectData(SerializationInfo info,StreamingContext context) {
            bool defined= (myFontRecord != null);
            info.AddValue("Defined",defined);
            if(defined) {
                // FontKey is a serializable struct, so the family, size and style travel together
                // under one name.
                info.AddValue("FontKey",myFontRecord.myKey);
            }
        }
        /// <summary>
        /// Runs on the finalizer thread when Dispose was never called. Clearing the field prevents
        /// the count from being released twice.
        /// </summary>
        ~FontHolder() {
            if(myFontRecord != null) {
                FontRecordCollection.Instance.ReleaseRecord(myFontRecord);
                myFontRecord=null;
            }
        }
        public void Dispose() {
            if(myFontRecord != null) {
                FontRecordCollection.Instance.ReleaseRecord(myFontRecord);
                myFontRecord=null;
            }
        }
        public FontHolder Clone() { return (new FontHolder(this));}

#region Font assignment from other Fonts

        /// <summary>
        /// An undefined source releases this holder's own count and leaves it undefined. A defined
        /// source makes it share the source's record.
        /// </summary>
        public void SetFont(FontHolder other) {
            FontRecord rec=other.myFontRecord;
            if(rec == null) {
                if(myFontRecord != null) {
                    FontRecordCollection.Instance.ReleaseRecord(myFontRecord);
                }
                myFontRecord=null;
                return;
            }
            SetFont(rec.myKey);
        }
        public void SetFont(string fontFamilyName,float fontSize,FontStyle fontStyle) {
            FontKey key = new FontKey(fontFamilyName,fontSize,fontStyle);
            SetFont(key);
        }
        public void SetFont(Font templateFont) {
            FontKey key = new FontKey(templateFont);
            SetFont(key);
        }
        public void SetFont(Font templateFont,float size) {
            FontKey key = new FontKey(templateFont,size);
            SetFont(key);
        }
        public void SetFont(Font templateFont,FontStyle style) {
            FontKey  key = new FontKey(templateFont,style);
            SetFont(key);
        }
        internal void SetFont(FontKey key) {
            // Taking the new record before releasing the old one keeps the shared font alive when
            // the key does not change. For example, a count of 1 goes to 2 and back to 1, rather
            // than to 0, which would dispose the Font and rebuild it.
            FontRecord old= myFontRecord;
            myFontRecord=FontRecordCollection.Instance.GetRecord(key);
            if(old != null){
                FontRecordCollection.Instance.ReleaseRecord(old);
            }
        }
#endregion
#region Properties
        public Font Font {
            get {
                // Undefined holders yield null rather than throwing.
                if(myFontRecord==null) { return null; }
                return myFontRecord.Font;
            }
        }
        public IntPtr GdiFont {
            get {
                if(myFontRecord==null) { return IntPtr.Zero; }
                return myFontRecord.GdiFont;
            }

        }
        public  string FamilyName {
            // Precondition: this and the next two property pairs require a defined holder. The
            // getters and setters dereference the record without a null check.
            get { return myFontRecord.myKey.FamilyName; }
            set {
                // FontKey is a struct, so newKey is a copy, and changing it leaves the key held by
                // the shared record untouched. For example, Arial 10 Bold with Size set to 12
                // moves to the record for "Arial:12:Bold" and releases the old one.
                FontKey newKey = myFontRecord.myKey;
                newKey.FamilyName=value;
                SetFont(newKey);
            }
        }
        public  float Size {
            get {return myFontRecord.myKey.Size;}
            set {
                FontKey newKey = myFontRecord.myKey;
                newKey.Size=value;
                SetFont(newKey);
            }
        }
        public  FontStyle Style {
            get {return myFontRecord.myKey.Style;}
            set {
                FontKey newKey = myFontRecord.myKey;
                newKey.Style=value;
                SetFont(newKey);
            }
        }
#endregion

        private FontRecord myFontRecord;
    }
}
