/*
 * Links the flash quotes toolbar items, reached through named proxies, to whichever
 * FlashQuotesDataSource is active. Activation fills the column set combo, subscribes to the
 * source's ColumnsChanged event and enables the items. Deactivation removes the subscription and
 * disables the items. Clicks and combo changes act on the active source and are ignored while
 * there is none.
 */
using System;
using System.Windows.Forms;

using LorleZo;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche.FlashQuotes
{
	public class FlashQuotesToolbar
	{
		public FlashQuotesToolbar()
		{
			// These names must equal the constants FlashQuotesFormTemplate uses to create the
			// matching toolbar items.
			btnNewRoot = new ToolbarButtonProxy("NewRootButton");
			btnBestFit = new ToolbarButtonProxy("BestFitButton");
			comboColumnSet = new ToolbarTextComboBoxProxy("FlashQuotesColumnSetComboBox");

			btnNewRoot.Click += new EventHandler(OnNewRoot);
			btnBestFit.Click += new EventHandler(OnBestFit);
			comboColumnSet.SelectedValueChanged += new EventHandler(comboColumnSet_SelectedValueChanged);

			proxies = new IToolbarItemProxy[] { btnNewRoot, btnBestFit, comboColumnSet };
			Enabled = false;
		}

        public IToolbarItemProxy[] Proxies
		{
			get { return proxies; }
		}
		public bool Enabled
		{
			set
			{
				btnNewRoot.Enabled = value;
				btnBestFit.Enabled = value;
				comboColumnSet.Enabled = value;
			}
		}

		private FlashQuotesDataSource ActiveDataSource
		{
			get { return myActiveDataSource; }
		}

		internal void OnDataSourceActivate(FlashQuotesDataSource dataSource)
		{
			myActiveDataSource = dataSource;
			initColumnsCombo(dataSource);

			dataSource.ColumnsChanged += new EventHandler(dataSource_ColumnsChanged);

			Enabled = true;
		}

		internal void OnDataSourceDeactivate(FlashQuotesDataSource dataSource)
		{
			myActiveDataSource = null;

			// A new delegate for the same method and target compares equal to the one added, so
			// this removes the handler added on activation.
			dataSource.ColumnsChanged -= new EventHandler(dataSource_ColumnsChanged);

			Enabled = false;
		}

		private void OnNewRoot(object sender, EventArgs e)
		{
			if (ActiveDataSource == null)
				return;

			FlashQuotesForm flashQuotesForm = ActiveDataSource.ParentForm as FlashQuotesForm;
			flashQuotesForm.Reinit();
		}

		private void OnBestFit(object sender, EventArgs e)
		{
			if (ActiveDataSource == null)
				return;
			ActiveDataSource.BestFitColumns();
		}

		/// <summary>
		/// The flag makes initColumnsCombo leave the list alone if setting ColumnCollectionName
		/// leads back into activation.
		/// </summary>
		private void comboColumnSet_SelectedValueChanged(object sender, EventArgs e)
		{
			if (ActiveDataSource != null)
			{
				mySkipInitColumnsCombo = true;
				ActiveDataSource.ColumnCollectionName = comboColumnSet.Text;
				mySkipInitColumnsCombo = false;
			}
		}

		/// <summary>
		/// The handler is subscribed only while a source is active, so ActiveDataSource is set
		/// here; the combo text follows the name the source now reports.
		/// </summary>
		private void dataSource_ColumnsChanged(object sender, EventArgs e)
		{
			comboColumnSet.Text = ActiveDataSource.ColumnCollectionName;
		}

		/// <summary>
		/// Replaces the list with every column set name of the source, selects the source's current
		/// name, then resizes the combo to fit.
		/// </summary>
		private void initColumnsCombo(FlashQuotesDataSource dataSource)
		{
			if (mySkipInitColumnsCombo)
				return;
			string[] names = dataSource.AllColumnCollectionNames;
			comboColumnSet.Items_Clear();
			comboColumnSet.Items_AddRange(names);
			comboColumnSet.SelectedItem = dataSource.ColumnCollectionName;
			comboColumnSet.FitOptimalSize();
		}

		ToolbarButtonProxy btnNewRoot;
		ToolbarButtonProxy btnBestFit;
		ToolbarTextComboBoxProxy comboColumnSet;
        IToolbarItemProxy[] proxies;
		FlashQuotesDataSource myActiveDataSource;
		bool mySkipInitColumnsCombo;
	}
}
