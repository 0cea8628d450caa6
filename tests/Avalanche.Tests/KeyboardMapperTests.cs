using System.Windows.Forms;
using DalleZo.Avalanche.KeyboardMapper;
using Xunit;

namespace Avalanche.Tests
{
	public class KeyboardMapperTests
	{
		[Fact]
		public void BindingsRouteKeysToTheActionThatOwnsThemLast()
		{
			// Character bindings are left out: the mapper turns characters into keys through the
			// Windows keyboard layout (user32 VkKeyScanEx), which Mono does not have.
			int zoomIn = 0, zoomOut = 0;
			LocalKeyboardMapper chart = new LocalKeyboardMapper("KeyboardMapperTests.Chart");
			chart.DefineKeyDownAction("ZoomIn", delegate { zoomIn++; }, Keys.Add);
			chart.DefineKeyUpAction("ZoomOut", delegate { zoomOut++; }, Keys.Subtract);

			Assert.True(chart.ProcessKeyDown(Keys.Add));
			Assert.True(chart.ProcessKeyUp(Keys.Subtract));
			Assert.Equal(new[] { 1, 1 }, new[] { zoomIn, zoomOut });
			// Key up and key down are separate maps, and modifiers are part of the key.
			Assert.False(chart.ProcessKeyUp(Keys.Add));
			Assert.False(chart.ProcessKeyDown(Keys.Control | Keys.Add));
			Assert.True(chart.IsInputKey(Keys.Subtract));

			// A second default definition keeps the binding already there but takes the new handler.
			int zoomInAgain = 0;
			chart.DefineKeyDownAction("ZoomIn", delegate { zoomInAgain++; }, Keys.Oemplus);
			Assert.False(chart.ProcessKeyDown(Keys.Oemplus));
			Assert.True(chart.ProcessKeyDown(Keys.Add));
			Assert.Equal(1, zoomInAgain);

			// Rebinding an action to a key another action holds takes the key over.
			chart.ChangeAction(new KeyboardActionRecord("ZoomOut", null, new Keys[] { Keys.Add, Keys.PageDown }, null));
			Assert.True(chart.ProcessKeyDown(Keys.Add));
			Assert.True(chart.ProcessKeyDown(Keys.PageDown));
			Assert.Equal(3, zoomOut);
			Assert.Equal(1, zoomInAgain);
			Assert.False(chart.ProcessKeyUp(Keys.Subtract));

			// Another window of the same context shares the keys but runs only its own handlers.
			LocalKeyboardMapper other = new LocalKeyboardMapper("KeyboardMapperTests.Chart");
			Assert.True(other.IsInputKey(Keys.PageDown));
			Assert.False(other.ProcessKeyDown(Keys.PageDown));
			Assert.Equal(3, zoomOut);
		}

		[Fact]
		public void RemovingAnActionFreesItsKeysAndReadingShowsEveryBinding()
		{
			KeyboardMapper mapper = new KeyboardMapper();
			mapper.Add(new KeyboardActionRecord("Up", new Keys[] { Keys.Up }, new Keys[] { Keys.W, Keys.K }, null));
			mapper.Add(new KeyboardActionRecord("Down", null, new Keys[] { Keys.Down }, null));

			KeyboardActionRecord up = mapper.Read("Up");
			Assert.Equal(new Keys[] { Keys.Up }, up.KeyUp);
			Assert.Equal(new Keys[] { Keys.W, Keys.K }, up.KeyDown);
			Assert.Null(mapper.Read("Down").KeyUp);
			Assert.Equal(2, mapper.ReadAll().Length);

			mapper.Remove("Up");
			Assert.False(mapper.ContainsKeyDown(Keys.K));
			Assert.False(mapper.ContainsKeyUp(Keys.Up));
			Assert.Equal("Down", mapper.GetKeyDownActionName(Keys.Down));
			Assert.Single(mapper.ReadAll());
		}

		[Fact]
		public void RebindingFreesTheKeysAnActionGivesUpButNotOnesAnotherActionTook()
		{
			KeyboardMapper mapper = new KeyboardMapper();
			mapper.Add(new KeyboardActionRecord("Up", null, new Keys[] { Keys.W, Keys.K }, null));
			mapper.Add(new KeyboardActionRecord("Down", null, new Keys[] { Keys.Down }, null));

			mapper.Change(new KeyboardActionRecord("Down", null, new Keys[] { Keys.Down, Keys.W }, null));
			mapper.Change(new KeyboardActionRecord("Up", null, new Keys[] { Keys.I }, null));
			Assert.False(mapper.ContainsKeyDown(Keys.K));
			Assert.Equal("Down", mapper.GetKeyDownActionName(Keys.W));
			Assert.Equal("Up", mapper.GetKeyDownActionName(Keys.I));
		}
	}
}
