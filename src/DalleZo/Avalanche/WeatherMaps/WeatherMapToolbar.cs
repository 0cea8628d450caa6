/*
 * Connects five toolbar proxies to one weather map window in both directions. Clicks and map
 * choices on the proxies call into the form, and the form's map, image and animation events
 * refresh the items through update. myIsUpdating marks the time when update is writing to the
 * items, and the map choice handler ignores events during that time. Dispose detaches from the
 * form and clears the reference, after which form events no longer reach update.
 */
using System;
using DalleZo.Avalanche.PlugIn;
using LorleZo;

namespace DalleZo.Avalanche.WeatherMaps
{
	/// <summary>
	/// Binds the weather map toolbar items of WeatherMapTemplate to one weather map window: the
	/// map combo box, auto size, and the animation buttons.
	/// </summary>
	public class WeatherMapToolbar : IDisposable
	{
		private WeatherMapForm myForm;
		private ToolbarTextComboBoxProxy myMapsCombo;
		private ToolbarButtonProxy myAutoSizeButton;
		private ToolbarButtonProxy myAnimationButton;
		private ToolbarButtonProxy myNextFrameButton;
		private ToolbarButtonProxy myPrevFrameButton;
		private IToolbarItemProxy[] myProxies;
		/// <summary>
		/// True only while update runs. It is reset in a finally block, so an exception cannot
		/// leave map selection blocked.
		/// </summary>
		private bool myIsUpdating;

		public WeatherMapToolbar(WeatherMapForm form)
		{
			myForm = form;
			myMapsCombo = new ToolbarTextComboBoxProxy(WeatherMapTemplate.WEATHER_MAPS_COMBO_BOX);
			myAutoSizeButton = new ToolbarButtonProxy(WeatherMapTemplate.AUTO_SIZE_BUTTON);
			myAnimationButton = new ToolbarButtonProxy(WeatherMapTemplate.ANIMATION_BUTTON);
			myNextFrameButton = new ToolbarButtonProxy(WeatherMapTemplate.ANIMATION_NEXT_FRAME_BUTTON);
			myPrevFrameButton = new ToolbarButtonProxy(WeatherMapTemplate.ANIMATION_PREV_FRAME_BUTTON);
			myProxies = new IToolbarItemProxy[] { myMapsCombo, myAutoSizeButton, myAnimationButton, myNextFrameButton, myPrevFrameButton };

			myMapsCombo.SelectionChangeCommitted += new EventHandler(OnMapSelected);
			myAutoSizeButton.Click += new EventHandler(OnAutoSize);
			myAnimationButton.Click += new EventHandler(OnAnimation);
			myNextFrameButton.Click += new EventHandler(OnNextFrame);
			myPrevFrameButton.Click += new EventHandler(OnPrevFrame);
			myForm.MapChangedEvent += new EventHandler(OnFormChanged);
			myForm.ImageChangedEvent += new EventHandler(OnFormChanged);
			myForm.AnimationChangedEvent += new EventHandler(OnFormChanged);
			// Names are loaded before update, so the combo already holds them when the current map
			// name is shown.
			fillMapNames();
			update();
		}

		public IToolbarItemProxy[] Proxies
		{
			get { return myProxies; }
		}

		public void Dispose()
		{
			// A second call returns here because the first one cleared myForm.
			if (myForm == null)
				return;
			myForm.MapChangedEvent -= new EventHandler(OnFormChanged);
			myForm.ImageChangedEvent -= new EventHandler(OnFormChanged);
			myForm.AnimationChangedEvent -= new EventHandler(OnFormChanged);
			myForm = null;
		}

		private void fillMapNames()
		{
			// Without an UnderlyingFacet, the combo is left empty.
			string[] names = myForm.UnderlyingFacet != null ? myForm.UnderlyingFacet.GetWeatherMapNames(true) : null;
			myMapsCombo.Items_Clear();
			if (names != null)
				myMapsCombo.Items_AddRange(names);
			myMapsCombo.FitOptimalSize();
		}

		/// <summary>
		/// Shows the window's current map and animation state on the items.
		/// </summary>
		private void update()
		{
			myIsUpdating = true;
			try
			{
				if (myForm.MapName != null)
					myMapsCombo.Text = myForm.MapName;
				myAutoSizeButton.Enabled = myForm.CanFitWindowToMap;
				// The three animation buttons share one enabled state, taken from CanAnimate.
				myAnimationButton.Enabled = myNextFrameButton.Enabled = myPrevFrameButton.Enabled = myForm.CanAnimate;
				myAnimationButton.Checked = myForm.Animate;
			}
			finally
			{
				myIsUpdating = false;
			}
		}

		private void OnFormChanged(object sender, EventArgs e)
		{
			// Ignores events that arrive after Dispose has cleared the form.
			if (myForm != null)
				update();
		}

		private void OnMapSelected(object sender, EventArgs e)
		{
			string name = myMapsCombo.SelectedItem as string;
			if (!myIsUpdating && name != null)
				myForm.MapName = name;
		}

		private void OnAutoSize(object sender, EventArgs e)
		{
			// Checked again at click time, so FitWindow runs only when the window allows it,
			// whatever state the button shows.
			if (myForm.CanFitWindowToMap)
				myForm.FitWindow();
		}

		private void OnAnimation(object sender, EventArgs e)
		{
			myForm.Animate = !myForm.Animate;
		}

		private void OnNextFrame(object sender, EventArgs e)
		{
			myForm.NextAnimationFrame();
		}

		private void OnPrevFrame(object sender, EventArgs e)
		{
			myForm.PrevAnimationFrame();
		}
	}
}
