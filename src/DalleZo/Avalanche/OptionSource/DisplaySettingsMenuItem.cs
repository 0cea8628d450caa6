/*
 * Menu item that keeps, alongside its text and click handler, an EOSPropertiesPage value set at
 * construction and readable or replaceable through PropertyPage.
 */
using System;
using System.Windows.Forms;

using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
    public class DisplaySettingsMenuItem: MenuItem
    {
        public DisplaySettingsMenuItem(string text, EventHandler onClick, EOSPropertiesPage propertyPage):base(text, onClick)
        {
            myPropertyPage = propertyPage;
        }

        public EOSPropertiesPage PropertyPage 
        {
            get
            {
                return myPropertyPage;
            }
            set
            {
                myPropertyPage = value;
            }
        }
		
        private EOSPropertiesPage myPropertyPage;
	}
}
