/*
 * Hosts an RssControl that fills a plug-in form, forwards its link requests through the form base
 * and adds an "Rss" top-level menu. A saved form is restored by building the control first, then
 * reading a small versioned StartupData record followed by the control's state as raw XML, in the
 * same order Serialize writes them. A static flag makes only the first load in the process report
 * errors from setting up the default feeds. Visibility overrides detach the control's browser on
 * hide and show it again once the form is visible inside an MDI parent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.RssReader
{
   public class RssReaderForm : AvalancheFormBase
   {
      /// <summary>
      /// Versioned header written ahead of the control's XML; Load falls back to defaults when the
      /// stream holds no NamedValues, and passes 0 as the fallback when the Version entry is
      /// absent.
      /// </summary>
      private class StartupData
      {
         public int Version;

         public StartupData()
         {
            SetDefaults();
         }

         public void Save(IFormatter formatter, Stream stream)
         {
            NamedValues v = new NamedValues("Data");
            v["Version"] = Version;
            formatter.Serialize(stream, v);
         }

         public void Load(IFormatter formatter, Stream stream)
         {
            NamedValues v = formatter.Deserialize(stream) as NamedValues;
            if (v != null)
            {
               Version = v.SafeGetInt32("Version", 0);
            }
            else
            {
               SetDefaults();
            }
         }

         public void SetDefaults()
         {
            Version = 1;
         }
      }

      private System.ComponentModel.Container components = null;

      private RssControl myRssControl;
      private StartupData myStartupData = new StartupData();

      //--- Constructors ---

      public RssReaderForm(KitSupport.Kit kit, FormTemplate template)
      {
         myTemplate = template;
         base.CreateLocalKit(kit);
         Init();
      }

      /// <summary>
      /// Init must run before Deserialize, since the XML is read into the existing myRssControl;
      /// SetRssItem is called only after the restored state is in place.
      /// </summary>
      public RssReaderForm(KitSupport.Kit kit, FormTemplate template, System.Runtime.Serialization.IFormatter formatter, Stream stream)
      {
         myTemplate = template;
         base.CreateLocalKit(kit);
         Init();
         Deserialize(formatter, stream);
         myRssControl.SetRssItem();
      }

      //--- Methods ---

      private void Init()
      {
         Caption = "Rss Reader";
         // The static default URL is cleared before RssManager.Instance is handed to the new
         // control.
         setRssInitializationUrl();
         myRssControl = new RssControl(RssManager.Instance);
         myRssControl.Dock = DockStyle.Fill;
         myRssControl.LinkRequest += new DalleZo.Utility.VoidFunctionString(myRssControl_LinkRequest);
         Controls.Add(myRssControl);
      }

      private void Deinit()
      {
         if (myRssControl != null)
         {
            // Unsubscribing drops the control's reference to this form's handler; a delegate built
            // from the same method removes the earlier one.
            myRssControl.LinkRequest -= new DalleZo.Utility.VoidFunctionString(myRssControl_LinkRequest);
            myRssControl.Dispose();
            myRssControl = null;
         }
      }

      private void setRssInitializationUrl()
      {
         RssManager.DefaultInitializationUrl = null;
      }

      private void checkRssInitialization()
      {
         if (RssManager.DefaultInitializationErrorText != null)
         {
            MessageBox.Show(
                this,
                RssManager.DefaultInitializationErrorText,
                "Error Initializing Default Rss Feeds",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
         }
      }

      public void Serialize(System.Runtime.Serialization.IFormatter formatter, Stream stream)
      {
         myStartupData.Save(formatter, stream);

         HierarchicalWriteAdapter ser = new HierarchicalWriteAdapter(formatter, stream);

         EasyXmlWriter xw = new EasyXmlWriter();
         xw.EasyWriteNode("rssControl", myRssControl);
         ser.Formatter.EmitRawXml(xw.Xml);

         ser.Flush();
      }

      public void Deserialize(System.Runtime.Serialization.IFormatter formatter, Stream stream)
      {
         // StartupData is read outside the try, so a bad header propagates to the caller, while
         // any failure reading the XML part is swallowed and leaves the control as Init built it.
         myStartupData.Load(formatter, stream);

         try
         {
            HierarchicalReadAdapter ser = new HierarchicalReadAdapter(formatter, stream);
            string xml = ser.Formatter.ReadRawXml();
            ser.Flush();

            EasyXmlReader xr = EasyXmlReader.FromXml(xml);
            xr.EasyReadNode("rssControl", myRssControl);

         }
         catch
         {
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            Deinit();
            if (components != null)
            {
               components.Dispose();
            }
         }

         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         components = new System.ComponentModel.Container();
         this.Size = new System.Drawing.Size(300, 300);
         this.Text = "RssReaderForm";
      }

      //--- Properties ---

      public RssControl RssControl
      {
         get
         {
            return myRssControl;
         }
      }

      private RssReaderFormTemplate TypedTemplate
      {
         get
         {
            // Returns null when the form was built with a template of another type.
            return Template as RssReaderFormTemplate;
         }
      }

      private RssToolbarGroup ToolbarGroup
      {
         get
         {
            return TypedTemplate.ToolbarGroup;
         }
      }

      public RssToolbar Toolbar
      {
         get
         {
            return TypedTemplate.Toolbar;
         }
      }

      //--- AvalancheFormBase overrides ---

      public override MenuItem[] TopLevelMenuItems
      {
         get
         {
            // A new MenuItem array is built on each get, wrapping the control's current items.
            return new MenuItem[] { new MenuItem("Rss", myRssControl.GetMenuItems()) };
         }
      }

      //--- Event handling ---

      private void myRssControl_LinkRequest(string s)
      {
         FireLinkRequest(s);
      }

      //--- Overrides ---

      static bool ourIsFirstStartup = true;

      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         runOnStartup();
      }

      private void runOnStartup()
      {
         // The flag is static, so only the first form loaded in the process shows the
         // initialization warning; later forms skip checkRssInitialization.
         if (ourIsFirstStartup)
         {
            ourIsFirstStartup = false;
            runOnFirstStartup();
         }
      }

      private void runOnFirstStartup()
      {
         checkRssInitialization();
      }

      protected override void OnVisibleChanged(EventArgs args)
      {
         base.OnVisibleChanged(args);
         if (Visible && IsHandleCreated && MdiParent != null)
         {
            myRssControl.MakeBrowserVisible();
         }
      }

      protected override void SetVisibleCore(bool becomeVisible)
      {
         // Only a currently visible form acts here: hiding detaches the browser before the base
         // hides the window, and a repeated show with a handle and MDI parent re-shows it; the
         // first transition to visible is handled in OnVisibleChanged.
         if (Visible)
         {
            if (!becomeVisible)
            {
               myRssControl.DetachBrowser();
            }
            else if (IsHandleCreated && MdiParent != null)
            {
               myRssControl.MakeBrowserVisible();
            }
         }
         base.SetVisibleCore(becomeVisible);
      }
   }
}
