/*
 * Keeps one shared font per FontKey, together with a use count. Font builds a GDI+ Font on first
 * access. GdiFont builds a second Font and its native HFONT through ToHfont. ReleaseFont disposes
 * both Font objects and deletes the HFONT. Dispose calls ReleaseFont, and so does
 * FontRecordCollection.ReleaseAllFonts, after which the next access builds the objects again.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AvalancheResources
{

	internal class FontRecord:IDisposable {
        [DllImport("gdi32.dll")]
            static extern IntPtr DeleteObject(
                [In] IntPtr hObject
                );
        public FontRecord(FontKey key) {
            // The record keeps its own copy of the key. ReleaseRecord later recomputes the
            // dictionary key from this copy.
            myKey=new FontKey(key);
            myFont=null;
            myGdiFont=null;
            myGdiHandle=IntPtr.Zero;
            myRefCount=0;
        }
        public Font Font {
            get {
                if(myFont== null) {
                    myFont= new Font(myKey.FamilyName,myKey.Size,myKey.Style);
                }
                return myFont;
            }
        }
        public IntPtr GdiFont {
            get{
                if(myGdiHandle==IntPtr.Zero) {
                    // A separate Font object backs the handle and is kept until ReleaseFont.
                    // Disposing it does not free the HFONT, which needs its own DeleteObject call.
                    myGdiFont= new Font(myKey.FamilyName,myKey.Size,myKey.Style);
                    myGdiHandle=myGdiFont.ToHfont();
                }
                return myGdiHandle;
            }
        }
        public void Dispose() {
            ReleaseFont();
        }
        internal void ReleaseFont(){
            if(myFont != null){
                myFont.Dispose();
                myFont=null;
            }
            if(myGdiHandle != IntPtr.Zero) {
                // A handle made by ToHfont is not freed by disposing its Font, so it is deleted
                // here before that Font is disposed.
                DeleteObject(myGdiHandle);
                myGdiHandle= IntPtr.Zero;
            }
            if(myGdiFont != null) {
                myGdiFont.Dispose();
                myGdiFont=null;
            }
        }
        /// <summary>
        /// Changed only under the collection's lock, in GetRecord and ReleaseRecord.
        /// </summary>
        internal int     myRefCount;
        internal FontKey myKey;
        private Font     myFont;
        private Font     myGdiFont;
        private IntPtr   myGdiHandle;
    }
}
