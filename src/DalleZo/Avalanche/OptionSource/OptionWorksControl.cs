/*
 * Panel that hosts a docked embedded browser showing a fixed page, with optional query text
 * appended, and reads the page's state back through script. The constructor creates the browser
 * and starts navigation. The DocumentCompleted handler then sets a flag, and GetState calls into
 * the page only after that flag is set. OnParentChangingVisibility adds the browser to the panel's
 * children or removes it as the parent is shown or hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ExtendedWebBrowser;

using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.OptionSource
{
    public class OptionWorksControl : Panel
    {
        private OptionWorksDataSource myDataSource;
        private ExtendedWebBrowser.ExtendedWebBrowser myBrowser;

        private bool myIsDocumentCompleted;

        public OptionWorksControl()
            : this(null)
        {
        }

        public OptionWorksControl(string urlParams)
        {
            myBrowser = new ExtendedWebBrowser.ExtendedWebBrowser();
            myBrowser.Parent = this;
            myBrowser.Dock = DockStyle.Fill;

            // urlParams is appended exactly as given, so it must already contain any leading
            // separator; null or empty leaves the base address.
            string url = "http://analytics.example/view.html" + (!String.IsNullOrEmpty(urlParams) ? urlParams : "");

            myBrowser.DocumentCompleted += myBrowser_DocumentCompleted;

            myBrowser.Navigate(url);
        }

        public string GetState()
        {
            // Until the first DocumentCompleted there is no page script to call, so null stands
            // for "state not available".
            if (!myIsDocumentCompleted)
            {
                return null;
            }

            try
            {
                object result = myBrowser.Document.InvokeScript("getOWInfo");

                string retStr = result as string;

                return retStr;
            }
            catch
            {
                // A failed script call gives the same null as a page that is not ready, and a
                // non-string result also becomes null through the as cast.
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public OptionWorksDataSource DataSource
        {
            get
            {
                return myDataSource;
            }
            set
            {
                myDataSource = value;
            }
        }

        public void OnParentChangingVisibility(bool goingVisible)
        {
            if (goingVisible)
            {
                attachBrowser();
            }
            else
            {
                detachBrowser();
            }
        }

        private bool isBrowserAttached
        {
            get
            {
                // Attached means the browser is currently one of this panel's child controls.
                return Contains(myBrowser);
            }
        }

        private void attachBrowser()
        {
            if (!isBrowserAttached)
            {
                Controls.Add(myBrowser);
            }
        }

        private void detachBrowser()
        {
            if (isBrowserAttached)
            {
                Controls.Remove(myBrowser);
            }
        }

        private void myBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Nothing resets this flag, so it stays true after the first completed load.
            myIsDocumentCompleted = true;
        }
    }
}
