using System;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Utility.DynamicPropertyDialogs;
using DalleZo.Utility.Undo;

namespace Avalanche.Application.News
{
	/// <summary>
	/// The custom news search: keywords, service, category, a time range and the largest number
	/// of stories, starting from the filter shown now. The search can be saved as a named filter,
	/// and that filter can be opened at once in a new tab.
	/// </summary>
	public class SearchOptionsDialog : AutoLayoutDialog
	{
		private const string ALL_SERVICES = "(All Services)";

		private NewsFacet myFacet;
		private AvalancheForm myForm;
		private TextBox txtKeywords = new TextBox();
		private ComboBox cbService = new ComboBox();
		private TextBox txtCategory = new TextBox();
		private DateTimePicker dtpFrom = new DateTimePicker();
		private DateTimePicker dtpTo = new DateTimePicker();
		private NumericUpDown udMaxCount = new NumericUpDown();
		private Button btnSaveFilter = new Button();

		public SearchOptionsDialog(NewsServerInfo serverInfo, NewsFilter currentFilter, NewsFacet facet, AvalancheForm form, NewsPropertiesExt properties)
			: this(serverInfo, currentFilter, facet, form, properties, ' ')
		{
		}

		/// <summary>
		/// A start character other than ' ' replaces the keywords, as typed on the headlines.
		/// </summary>
		public SearchOptionsDialog(NewsServerInfo serverInfo, NewsFilter currentFilter, NewsFacet facet, AvalancheForm form, NewsPropertiesExt properties, char startCharacter)
		{
			myFacet = facet;
			myForm = form;
			Caption = "Custom News Search";

			txtKeywords.Width = txtCategory.Width = 260;
			txtKeywords.CharacterCasing = CharacterCasing.Upper;
			cbService.DropDownStyle = ComboBoxStyle.DropDownList;
			cbService.Width = 200;
			cbService.Items.Add(ALL_SERVICES);
			if (serverInfo != null)
				cbService.Items.AddRange(NewsHelpers.GetNewsServiceNames(serverInfo));
			cbService.SelectedIndex = 0;
			foreach (DateTimePicker picker in new DateTimePicker[] { dtpFrom, dtpTo })
			{
				picker.ShowCheckBox = true;
				picker.Checked = false;
				picker.Format = DateTimePickerFormat.Custom;
				picker.CustomFormat = "M/d/yyyy H:mm";
				picker.Width = 160;
			}
			udMaxCount.Maximum = 100000;
			btnSaveFilter.Text = "Save As Filter...";
			btnSaveFilter.Width = 120;
			btnSaveFilter.Click += new EventHandler(OnSaveFilter);

			if (currentFilter != null)
				setFilter(currentFilter);
			if (startCharacter != ' ')
			{
				txtKeywords.Text = startCharacter.ToString();
				txtKeywords.SelectionStart = 1;
			}
			SetControls(new string[] { "Keywords", "Service", "Category", "From", "To", "Most stories (0 for no limit)", "" },
				new Control[] { txtKeywords, cbService, txtCategory, dtpFrom, dtpTo, udMaxCount, btnSaveFilter });
		}

		private void setFilter(NewsFilter filter)
		{
			if (filter[StandardNewsAttributes.SEARCH_STRING].Length > 0)
			{
				UniversalSearchString search = filter[StandardNewsAttributes.SEARCH_STRING][0] as UniversalSearchString;
				if (search != null)
					txtKeywords.Text = search.FilterText;
			}
			if (filter[StandardNewsAttributes.SERVICE].Length > 0 && cbService.Items.Contains(filter[StandardNewsAttributes.SERVICE][0]))
				cbService.SelectedItem = filter[StandardNewsAttributes.SERVICE][0];
			if (filter[StandardNewsAttributes.CATEGORY].Length > 0)
				txtCategory.Text = filter[StandardNewsAttributes.CATEGORY][0] as string;
			NewsFilterWrapper wrapper = new NewsFilterWrapper(filter);
			if (filter[StandardNewsAttributes.BEGIN_TIME].Length > 0)
			{
				dtpFrom.Value = wrapper.FromDateTime;
				dtpFrom.Checked = true;
			}
			if (filter[StandardNewsAttributes.END_TIME].Length > 0)
			{
				dtpTo.Value = wrapper.ToDateTime;
				dtpTo.Checked = true;
			}
			if (filter[StandardNewsAttributes.COUNT].Length > 0)
				udMaxCount.Value = Math.Min(udMaxCount.Maximum, wrapper.MaxCount);
		}

		/// <summary>
		/// The kit's default filter narrowed by what the dialog holds. Throws ExpressionException
		/// when the keywords are not a valid search.
		/// </summary>
		public NewsFilter GenerateFilter()
		{
			NewsFilter filter = myFacet.CreateDefaultFilter();
			NewsFilterWrapper wrapper = new NewsFilterWrapper(filter);
			if (txtKeywords.Text.Trim().Length > 0)
				wrapper.Keywords = txtKeywords.Text.Trim();
			if (cbService.SelectedIndex > 0)
				wrapper.Services = new string[] { (string)cbService.SelectedItem };
			if (txtCategory.Text.Trim().Length > 0)
				wrapper.Categories = new string[] { txtCategory.Text.Trim() };
			if (dtpFrom.Checked)
				wrapper.FromDateTime = dtpFrom.Value;
			if (dtpTo.Checked)
				wrapper.ToDateTime = dtpTo.Value;
			if (udMaxCount.Value > 0)
				wrapper.MaxCount = (ulong)udMaxCount.Value;
			return filter;
		}

		/// <summary>
		/// An invalid search keeps the dialog open.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK && !isValid())
				e.Cancel = true;
			base.OnClosing(e);
		}

		private bool isValid()
		{
			try
			{
				GenerateFilter();
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
		}

		/// <summary>
		/// Saves the search in the news template's filter list; when asked, the filter opens in a
		/// new tab and the dialog closes.
		/// </summary>
		private void OnSaveFilter(object sender, EventArgs e)
		{
			NewsTemplate template = myForm != null ? myForm.Template as NewsTemplate : null;
			if (template == null || template.NewsFilterList == null || !isValid())
				return;
			NewsFilterInfo info = new NewsFilterInfo("", GenerateFilter());
			using (AddFilterDialog dlg = new AddFilterDialog("Save Filter", info, template.NewsFilterList))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				template.NewsFilterList.Add(dlg.FilterInfo);
				NewsWindow window = myForm as NewsWindow;
				if (dlg.CreateANewTabAndApply && window != null)
				{
					UndoBuffer.Get.Execute(new CreateNewTabPageFromFilterAction(window, dlg.FilterInfo.Name, dlg.FilterInfo.Filter));
					DialogResult = DialogResult.Cancel;
				}
			}
		}
	}
}
