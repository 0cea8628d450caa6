/*
 * Describes the RSS Reader plug-in form to the host: its menu and button text, icon, Ctrl+R
 * shortcut and singleton kind, and how to create, save and restore RssReaderForm instances. The
 * toolbar group set in the constructor is the one that ToolbarGroup and Toolbar later cast back
 * and expose to the forms.
 */
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.RssReader
{
   [DalleZo.Avalanche.PlugIn.Order(75)]
   public class RssReaderFormTemplate : FormTemplate
   {
      //--- Constructors ---

      public RssReaderFormTemplate()
      {
         EasyToolbarGroup = new RssToolbarGroup();
      }
      //--- FormTemplate overrides ---

      public override string MenuItemText
      {
         get
         {
            return "RSS Reader";
         }
      }

      public override string ButtonText
      {
         get
         {
            return "RSS Reader";
         }
      }

      public override Icon Icon
      {
         get
         {
            return AvalancheResources.AvalancheIcons.PlugInIcons.Rss;
         }
      }

      public override System.Windows.Forms.Shortcut MenuItemDefaultShortcut
      {
         get
         {
            return Shortcut.CtrlR;
         }
      }

      override public AvalancheForm NewForm(KitSupport.Kit kit)
      {
         RssReaderForm f = new RssReaderForm(kit, this);
         // NewForm and DeserializeForm both copy the template's icon onto the new form.
         f.Icon = Icon;
         return f;
      }

      public override AvalancheForm DeserializeForm(System.Runtime.Serialization.IFormatter formatter, Stream stream)
      {
         // The formatter's streaming context must carry an IDictionary holding the Kit under the
         // key typeof(Kit); otherwise a cast here throws.
         System.Collections.IDictionary ctx = (System.Collections.IDictionary)(formatter.Context.Context);
         Kit kit = (Kit)ctx[typeof(Kit)];

         RssReaderForm f = new RssReaderForm(kit, this, formatter, stream);
         f.Icon = Icon;
         return f;
      }

      /// <summary>
      /// Expects a form created by this template; any other form type fails the cast.
      /// </summary>
      public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
      {
         ((RssReaderForm)form).Serialize(formatter, stream);
      }

      public override ESingletonType SingletonType
      {
         get
         {
            return ESingletonType.AssetClass;
         }
      }

      public RssToolbarGroup ToolbarGroup
      {
         get
         {
            return EasyToolbarGroup as RssToolbarGroup;
         }
      }

      public RssToolbar Toolbar
      {
         get
         {
            return ToolbarGroup.CommonPlugInToolbar;
         }
      }
   }
}
