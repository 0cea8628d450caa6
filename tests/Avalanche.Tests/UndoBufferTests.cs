/*
 * Exercises an undo buffer over a small object tree, where a board registers two counters under
 * the names "first" and "second" and the test actions change those counters. Each action's
 * PerformUserAction applies its change and returns the inverse action. The buffer keeps that
 * inverse as the undo step. Undoing runs the step and keeps what it returns as the redo step. The
 * tests check execute, undo, redo and clear on the live counters, a composite whose middle part
 * yields no undo step, and a recorded composite that reads back from a saved file as one entry.
 */
using System;
using System.IO;
using DalleZo.Utility.Undo;
using Xunit;

namespace Avalanche.Tests
{
	public class UndoBufferTests
	{
		private class Counter : DomObject
		{
			public int Value;
		}

		/// <summary>
		/// The names given here are the paths by which reference-only fields of stored actions find
		/// the counters again; each test adds the board as a top object before executing, so those
		/// paths start from it.
		/// </summary>
		private class Board : DomObjectContainer
		{
			public readonly Counter First = new Counter();
			public readonly Counter Second = new Counter();

			public void GetDomSubObjects(DomObjectCollection collection)
			{
				collection.Add("first", First);
				collection.Add("second", Second);
			}
		}

		[Serializable]
		private class AddAction : UserAction, UndoAction
		{
			/// <summary>
			/// Serialized as a reference rather than as a counter of its own, so undo and redo
			/// change the board's counter, as the value asserts after each undo show.
			/// </summary>
			[SerializeReferenceOnly] private Counter myTarget;
			private int myDelta;

			public AddAction(Counter target, int delta)
			{
				myTarget = target;
				myDelta = delta;
			}

			public string GetActionName()
			{
				return "Add " + myDelta;
			}

			/// <summary>
			/// Applies the delta and returns its inverse: adding 5 to 3 gives 8 and returns an undo
			/// step named "Add -5".
			/// </summary>
			public UndoAction PerformUserAction()
			{
				myTarget.Value += myDelta;
				return new AddAction(myTarget, -myDelta);
			}

			public UserAction PerformUndoAction()
			{
				// Undoing is the same addition with the stored delta; the inverse it returns is an
				// AddAction, which is also a UserAction, so the cast holds and that inverse
				// becomes the redo step.
				return (UserAction)PerformUserAction();
			}
		}

		/// <summary>
		/// Sets a counter; made without a kit, so its [AppDomainLifetime] field is null.
		/// </summary>
		[Serializable]
		private class SetAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly] private Counter myTarget;
			[AppDomainLifetime] private object myKit;
			private int myValue;

			public SetAction(Counter target, int value)
			{
				myTarget = target;
				myValue = value;
			}

			public string GetActionName()
			{
				return "Set " + myValue;
			}

			public UndoAction PerformUserAction()
			{
				// Keeps the value before the set so the returned step can restore it: setting 7
				// over 0 returns a step named "Set 0".
				int old = myTarget.Value;
				myTarget.Value = myValue;
				return new SetAction(myTarget, old);
			}

			public UserAction PerformUndoAction()
			{
				return (UserAction)PerformUserAction();
			}
		}

		/// <summary>
		/// Changes nothing, so it gives no undo step.
		/// </summary>
		[Serializable]
		private class NoChangeAction : UserAction
		{
			public string GetActionName()
			{
				return "No change";
			}

			public UndoAction PerformUserAction()
			{
				return null;
			}
		}

		[Fact]
		public void ExecuteUndoRedoAndClearWorkOnTheLiveObjects()
		{
			UndoBuffer buffer = new UndoBuffer();
			Board board = new Board();
			buffer.AddTopObject(board);
			int cleared = 0;
			// Counts UndoBufferCleared events; the final count of 1 shows that execute, undo and
			// redo raise none and ClearAllActions raises one.
			buffer.UndoBufferCleared += delegate { ++cleared; };

			buffer.Execute(new AddAction(board.Second, 5));
			buffer.Execute(new AddAction(board.Second, 3));
			Assert.Equal(8, board.Second.Value);
			Assert.True(buffer.CanUndo());
			Assert.False(buffer.CanRedo());
			// The top undo name is that of the stored inverse: after adding 5 then 3 it is "Add
			// -3", and undoing it leaves "Add 3" on the redo side.
			Assert.Equal("Add -3", buffer.GetTopUndoActionName());

			// The stored undo steps reach the counter again through its path from the board.
			buffer.Undo();
			Assert.Equal(5, board.Second.Value);
			Assert.Equal("Add 3", buffer.GetTopRedoActionName());
			buffer.Undo();
			Assert.Equal(0, board.Second.Value);
			Assert.False(buffer.CanUndo());
			Assert.Equal(0, board.First.Value);

			buffer.Redo();
			Assert.Equal(5, board.Second.Value);
			Assert.True(buffer.CanRedo());

			// A new action drops what could still be redone.
			buffer.Execute(new AddAction(board.First, 10));
			Assert.False(buffer.CanRedo());
			Assert.Equal(10, board.First.Value);
			// With nothing left to redo, Redo throws ArgumentException rather than doing nothing.
			Assert.Throws<ArgumentException>(() => buffer.Redo());

			buffer.ClearAllActions();
			Assert.False(buffer.CanUndo());
			Assert.False(buffer.CanRedo());
			Assert.Equal(1, cleared);
		}

		[Fact]
		public void AStepWithoutAKitIsUndone()
		{
			UndoBuffer buffer = new UndoBuffer();
			Board board = new Board();
			buffer.AddTopObject(board);

			buffer.Execute(new SetAction(board.First, 7));
			buffer.Undo();
			Assert.Equal(0, board.First.Value);
		}

		[Fact]
		public void ACompositeStepWithAPartThatChangesNothingIsUndoneAsOne()
		{
			UndoBuffer buffer = new UndoBuffer();
			Board board = new Board();
			buffer.AddTopObject(board);

			// The parts add 4 to First, change nothing, and add 2 to Second; the middle part's
			// null undo step still leaves one step named "Change" that undoes and redoes the other
			// two together.
			buffer.Execute(new CompositeAction2(new UserAction[] { new AddAction(board.First, 4), new NoChangeAction(), new AddAction(board.Second, 2) }, "Change"));
			Assert.Equal("Change", buffer.GetTopUndoActionName());
			buffer.Undo();
			Assert.Equal(0, board.First.Value);
			Assert.Equal(0, board.Second.Value);
			buffer.Redo();
			Assert.Equal(4, board.First.Value);
			Assert.Equal(2, board.Second.Value);
		}

		[Fact]
		public void ActionsRecordedInsideACompositeAreSavedAndReadBackAsOne()
		{
			// A fresh folder under the temp path for each run; the finally block deletes it with
			// all its contents even when an assertion fails.
			string folder = Path.Combine(Path.GetTempPath(), "UndoBufferTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				ActionRecorder recorder = new ActionRecorder(new FileInfo(Path.Combine(folder, "recording.xml")));
				recorder.RecordBeginCompositeAction("Change");
				recorder.RecordExecute(new NoChangeAction());
				// The begin, execute and end calls group the recorded NoChangeAction, so reading
				// the saved file back yields one entry named "Do Change" whose XML holds the
				// action's type name.
				recorder.RecordEndCompositeAction(null);
				string saved = Path.Combine(folder, "saved.xml");
				recorder.SaveTo(saved);

				ActionPlayer player = new ActionPlayer();
				player.ReadFrom(new FileInfo(saved));
				Assert.Equal(1, player.Length);
				Assert.Equal("Do Change", player[0].Name);
				Assert.Contains("NoChangeAction", player[0].ContentAsXml);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
