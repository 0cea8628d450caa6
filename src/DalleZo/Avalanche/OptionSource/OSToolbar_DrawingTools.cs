/*
 * Builds a toolbar with one check button per chart tool in OSChartTools.All and keeps it in step
 * with the active option control. Checking a button asks that control to switch to the button's
 * tool. The control's tool-changed event is subscribed in EasyActivate and removed in
 * EasyDeactivate; when it fires, the button whose tool type matches the active tool is rechecked.
 * Buttons are enabled only while an active control exists and its ShowTest flag is set.
 */
using DalleZo.Avalanche.PlugIn;
using LorleZo;
using System;

namespace DalleZo.Avalanche.OptionSource
{
	public class OSToolbar_DrawingTools : EasyDrawingToolsToolbar
	{
		public OSToolbar_DrawingTools(): base ("OptionSource Tools")
		{
			foreach (ChartToolInfo chartToolInfo in OSChartTools.All)
			{
				OSDrawingToolButton button = new OSDrawingToolButton(chartToolInfo);
				Add(button);
				button.CheckedChanged += ChartToolOnCheckedChanged;
			}
		}
		
		private int Count
		{
			get { return EasyGetToolbarItemCount(); }
		}
		
		/// <summary>
		/// Returns null when the item at index is not an OSDrawingToolButton.
		/// </summary>
		private OSDrawingToolButton this[int index]
		{
			get { return EasyGetToolbarItemAt(index) as OSDrawingToolButton; }
		}
		
		private void changeActiveChartTool(OSDrawingToolButton btn)
		{
			if (ActiveOS.Control != null && btn != null)
			{
				ActiveOS.Control.ChangeChartTool(btn.Info);
			}
		}
		
		private void updateChartToolButtons()
		{
			if (ActiveOS.Control != null && ActiveOS.Control.ShowTest)
			{
				IChartTool chartTool = ActiveOS.Control.GetActiveChartTool();
				Type chartToolType = chartTool.GetType();
				for (int i = 0; i < Count; i++)
				{
					OSDrawingToolButton button = this[i];
					button.Enabled = true;
					// Type equality is exact, so only a button whose ToolType is the active tool's
					// own runtime type gets checked.
					button.Checked = (button.Info.ToolType == chartToolType);
				}
			}
			else
			{
				// since we can only change chart tools from the new toolbar button,
				// the control must be disabled to prevent confusion.
				
				for (int i = 0; i < Count; i++)
				{
					this[i].Enabled = false;
				}
			}	
		}
		
		private void ChartToolOnCheckedChanged(object sender, EventArgs e)
		{
			OSDrawingToolButton button = sender as OSDrawingToolButton;
			if (button != null) {
				// Only a newly checked button acts; an uncheck event leaves the tool unchanged.
				if (button.Checked) {
					changeActiveChartTool(button);
				}
			}
		}
		
		private void OnActiveChartToolChanged()
		{
			updateChartToolButtons();
		}
		
		// The option control that OnActiveChartToolChanged is subscribed to while the toolbar is active.
		private OSControl myControl;
		
		public override void EasyActivate()
		{
			// The control is stored so EasyDeactivate unsubscribes from this same control even if
			// ActiveOS.Control has changed since.
			myControl = ActiveOS.Control;
			if (myControl != null)
				myControl.OnActiveChartToolChangedEvent += OnActiveChartToolChanged;
			updateChartToolButtons();
		}
		
		public override void EasyDeactivate()
		{
			if (myControl != null)
				myControl.OnActiveChartToolChangedEvent -= OnActiveChartToolChanged;
			myControl = null;
		}
		
		internal class OSDrawingToolButton : EasyToolbarCheckButton
		{
			public readonly ChartToolInfo Info;
			public OSDrawingToolButton(ChartToolInfo info):
				base ("OSChartTool." + info.Name, info.Image, info.Name, null, ToolbarItemDisplayStyle.ImageOnly)
			{
				this.Info = info;
			}
		}
	}
}
