#region Using directives

using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

using AvalancheResources;

using DalleZo.Utility;

using DalleZo.Utility.Serialization;

#endregion

namespace DalleZo.Utility.Undo
{
	/// <summary>
	/// A class for recording all actions taken by the user in building configurations
	/// and writing them to disk in a file, so that they can later be played back.
	/// </summary>
	public class ActionRecorder
	{
		/// <summary>
		/// Create a recording action recorder, to record all actions taken.
		/// </summary>
		/// <param name="recordingFile">A FileInfo describing the output file into which
		/// all actions will be written.</param>
		public static void Create( FileInfo recordingFile )
		{
			// Only one recording may exist per process; Create fails if a recorder is already set,
			// and IsRecording is true from here on.
			Param.IsNull( ourActionRecorder );
			ourActionRecorder = new ActionRecorder( recordingFile );
		}

		/// <summary>
		/// ActionRecorder is a singleton. Use ActionRecorder.Get to get a reference to it
		/// </summary>
		public static ActionRecorder Get
		{
			get
			{
				// Get fails until Create has been called, so callers that may run without
				// recording should test IsRecording first.
				Param.NotNull( ourActionRecorder );
				return ourActionRecorder;
			}
		}

		/// <summary>
		/// Returns true if recording is in progress, else returns false.
		/// </summary>
		static public bool IsRecording
		{
			get { return ourActionRecorder != null; }
		}

		// singleton member variable
		static ActionRecorder ourActionRecorder;

		RecordedActionsBuffer myRecordedActionsBuffer;
		bool myBlockRecording;

		// the constructor for this class creates a recording buffer, so that actions can be
		// recorded during user session. In addition, it creates the output file on construction
		// and hands it to the recording buffer, so that it can output both in-memory as it
		// records and to that file.
		public ActionRecorder( FileInfo recordingFile )
		{
			// The buffer starts empty, so writing it to the file right away only truncates the
			// file with FileMode.Create; later entries are appended one at a time.
			myRecordedActionsBuffer = new RecordedActionsBuffer();
			// since we are recording, we immediately write the file being recorded to,
			// in addition to maintaining a accumulating list internally.
			myRecordedActionsBuffer.OutputAllRecordedActionsTo( recordingFile );

			// we enable incremental output of recording, so that
			// if the program hard crashes, we still have all actions up to the crash.
			myRecordedActionsBuffer.IncrementalRecording = recordingFile;
		}

		// to record the execution of a user action, call this function.
		// The userAction itself, as well as its XML translation are recorded.
		public void RecordExecute(UserAction userAction)
		{
			// While blocked, user actions are dropped but undo, redo, cancel and exception entries
			// are still written; the block lifts only in RecordEndCompositeAction.
			if ( !myBlockRecording )
			{
				RecordedAction recordedActionToAdd = new RecordedActionsBuffer.RecordedUserAction( userAction );
				myRecordedActionsBuffer.RecordAndIncrementallyOutput( recordedActionToAdd );
			}
		}

		// composite actions are actions that are made up of many user actions.
		// to record these, the ActionRecorder is first put in a mode where the individual
		// actions are wrapped in a composite action element in the recorded file.
		// when the composite action is complete, RecordEndCompositeAction() is called, so that
		// the ActionRecorder can close the composite action.
		public void RecordBeginCompositeAction(string compositeActionName)
		{
			// Nested begins only bump a level counter; just the outermost begin writes the opening
			// CompositeAction tag.
			myRecordedActionsBuffer.RecordCompositeActionBeginning(compositeActionName);
		}

		// see comments for RecordBeginCompositeAction()
		public void RecordEndCompositeAction(string compositeActionName)
		{
			myRecordedActionsBuffer.RecordCompositeActionEnd(compositeActionName);
			// The block is cleared even when this end closes only an inner level of nesting.
			myBlockRecording = false;
		}
		public void BlockRecordingUntilEndCompositeAction()
		{
			myBlockRecording = true;
		}
		// to record undo's call this.
		public void RecordUndo(string undoneActionName)
		{
			RecordedAction recordedActionToAdd = new RecordedActionsBuffer.RecordedUndoAction( undoneActionName );
			myRecordedActionsBuffer.RecordAndIncrementallyOutput( recordedActionToAdd );
		}

		public void RecordRedo(string redoneActionName)
		{
			RecordedAction recordedActionToAdd = new RecordedActionsBuffer.RecordedRedoAction( redoneActionName );
			myRecordedActionsBuffer.RecordAndIncrementallyOutput( recordedActionToAdd );
		}

		public void RecordInitialState(string configurationAsXml)
		{
			RecordedAction recordedActionToAdd = new RecordedActionsBuffer.RecordedInitialState( 
				configurationAsXml );
			myRecordedActionsBuffer.RecordAndIncrementallyOutput( recordedActionToAdd );
		}

		public void RecordActionCancellation(string cancelledActionName)
		{
			RecordedAction recordedActionToAdd = new RecordedActionsBuffer.RecordedActionCancellation( cancelledActionName );
			myRecordedActionsBuffer.RecordAndIncrementallyOutput( recordedActionToAdd );
		}

		public void RecordThrownException(Exception ex)
		{
			RecordedAction recordedActionToAdd = new RecordedActionsBuffer.RecordedThrownException( ex );
			myRecordedActionsBuffer.RecordAndIncrementallyOutput( recordedActionToAdd );
		}

		// save the recorded actions to the specified file, using the file in write mode.
		public void SaveTo( string fileName )
		{
			FileInfo fileToSaveTo = new FileInfo( fileName );

			// Rewrites the file from the top-level list, where each finished composite stands as one
			// entry holding the actions recorded inside it.
			myRecordedActionsBuffer.OutputAllRecordedActionsTo( fileToSaveTo );
		}
	}

	/// <summary>
	/// A class for playing back the actions taken by the user in building configurations.
	/// </summary>
	public class ActionPlayer
	{
		/// <summary>
		/// Create a recording action player, to play back all actions taken.
		/// </summary>
		public static void Create()
		{
			Param.IsNull( ourActionPlayer );
			ourActionPlayer = new ActionPlayer(  );
		}

		/// <summary>
		/// Returns true if playback is in progress, else returns false.
		/// </summary>
		static public bool IsPlaying
		{
			get { return ourActionPlayer != null; }
		}

		/// <summary>
		/// ActionPlayer is a singleton. Use ActionPlayer.Get to get a reference to it
		/// </summary>
		public static ActionPlayer Get
		{
			get
			{
				Param.NotNull( ourActionPlayer );
				return ourActionPlayer;
			}
		}

		// singleton member variable
		static ActionPlayer ourActionPlayer;

		RecordedActionsBuffer myRecordedActionsBuffer;
		int myCurrentPosition;

		// the constructor for this class creates a playback buffer, so that actions can be read from
		// a file in advance of playback. it initialized the current position to the start of that buffer.
		// it doesn't open the playback file on construction; ReadFrom reads it.
		public ActionPlayer(  )
		{
			myRecordedActionsBuffer = new RecordedActionsBuffer();
			myCurrentPosition = 0;
		}

		// read all actions from the specified file to set up recording playback.
		public void ReadFrom( FileInfo playbackFile)
		{
			myRecordedActionsBuffer.ReadAllRecordingActionsFrom( playbackFile );
			// currentPosition = 1 to skip over the initial state, which begins a particular recording.
			myCurrentPosition = 1;
		}

		public RecordedAction[] RecordedActions
		{
			get
			{
				return myRecordedActionsBuffer.RecordedActions;
			}
		}

		public RecordedAction CurrentAction
		{
			get
			{
				// Reading at EOF throws, because the position then equals the list count.
				return myRecordedActionsBuffer[myCurrentPosition];
			}
		}

		public int Position
		{
			get
			{
				return myCurrentPosition;
			}
		}

		public int Length
		{
			get
			{
				return myRecordedActionsBuffer.Length;
			}
		}

		public bool EOF
		{
			get
			{
				// Position only moves forward, so this is an equality test; ExecuteNext and
				// SkipNext advance by at most two and check for EOF before the second step.
				return myCurrentPosition == myRecordedActionsBuffer.Length;
			}
		}

		public RecordedAction this[int index]
		{
			get
			{
				return myRecordedActionsBuffer[index];
			}
		}

		// execute the next action in the playback queue and return whether there is another or not (after that).
		public bool ExecuteNext(ConfigurationLoader configurationLoader)
		{
			// Advancing past the action before running it keeps the position moving even if
			// Execute throws, as a replayed exception always does.
			Param.Check( !EOF );

			RecordedAction currentAction = this[myCurrentPosition];
			myCurrentPosition++;
			// A cancellation right after an action means that action must not be replayed; both
			// are stepped over. Lists filled by ReadFrom hold no cancellation entries, since
			// reading folds them into the cancelled action.
			if ( !EOF && this[myCurrentPosition].GetType() == typeof(RecordedActionsBuffer.RecordedActionCancellation))
				myCurrentPosition++;
			else currentAction.Execute(configurationLoader);

			return !EOF;
		}

		// skip the next action in the playback queue and return whether there is another or not (after that). 
		// also skip the subsequent action as well if it is the RecordedActionCancellation action.
		public bool SkipNext()
		{
			Param.Check(!EOF);

			// The current action is read only so that an out-of-range position throws here as it
			// does in ExecuteNext.
			RecordedAction currentAction = this[myCurrentPosition];
			myCurrentPosition++;
			if ( !EOF && this[myCurrentPosition].GetType() == typeof(RecordedActionsBuffer.RecordedActionCancellation))
				myCurrentPosition++;

			return !EOF;
		}
	}

	// abstract class representing an action. By being abstract, it cannot be instantiated, making sure that
	// the only actions that get represented are derived ones, each representing a concrete action
	public abstract class RecordedAction
	{
		protected RecordedAction( string name, string packagedObjectContent )
		{
			myName = name;
			myPackagedObjectContent = packagedObjectContent;
		}

		public string Name
		{
			get { return myName; }
		}

		public string ContentAsXml
		{
			get { return myPackagedObjectContent; }
		}

		// derived classes override this function to emit the content of the object they represent.
		public virtual void EmitContentToXml(XmlWriter xmlWriter)
		{
		}

		// this function will emit the element, attribute, and content into XML, then call the derived
		// class to emit the content for the object it represents.
		public void WriteToXml(XmlWriter xmlWriter)
		{
			// The element name comes from the type map, so every concrete subclass must be
			// registered in the static constructor or this check fails.
			xmlWriter.WriteStartElement( RecordedActionsBuffer.GetElementName(this.GetType()) );
			xmlWriter.WriteAttributeString( RecordedActionsBuffer.AttributeNameForActionName, myName );
			this.EmitContentToXml(xmlWriter);
			xmlWriter.WriteEndElement();

			// Flushed after each element so an entry reaches the file even if the process dies
			// before the writer is closed.
			xmlWriter.Flush();
		}

		// derived classes must implement this function to do what they need to in order to execute, usually invoking
		// some method on either the undo buffer or on the configuration loader.
		public virtual void Execute(ConfigurationLoader configurationLoader)
		{
		}

		public override string ToString()
		{
			return Name;
		}

		// derived classes should override this function (if needed) to indicate that they are skippable in playback.
		public virtual bool isSkippable()
		{
			// Only RecordedThrownException overrides this to return true.
			return false;
		}

		protected string myName;
		protected string myPackagedObjectContent;
	} // end class RecordedAction

	// a class instance will have an array list of actions that have been "recorded" in one of two modes.
	// when the instance is recording, it is either accumulating in-memory the actions to record
	// or that, in addition to accumulating in-memory, they are also being output to a file. when the
	// instance is playing back, it is accumulating in-memory the action that it's reading from a file.
	internal class RecordedActionsBuffer
	{
		internal RecordedActionsBuffer()
		{
			myRecordedActionsList = new System.Collections.ArrayList();
			myCompositeActionsList = new System.Collections.ArrayList();
			myIncrementalRecordingFile = null;
		}

		public FileInfo IncrementalRecording
		{
			get { return myIncrementalRecordingFile; }
			set { myIncrementalRecordingFile = value; }
		}

		internal void RecordAndIncrementallyOutput(RecordedAction recordedAction)
		{
			// While any composite level is open, actions go to the composite list instead of the
			// main one, but each is still appended to the file straight away. The outermost end
			// moves them into the main list as one composite.
			if ( myCompositeActionLevel > 0 )
			{
				myCompositeActionsList.Add(recordedAction);
			}
			else
			{
				myRecordedActionsList.Add(recordedAction);
			}

			if ( myIncrementalRecordingFile != null )
			{
				// The file is reopened and closed for each action, so everything recorded before a
				// crash is already on disk. The file holds a series of elements with no single
				// root element.
				StreamWriter fileAppender = new StreamWriter(myIncrementalRecordingFile.Open(
					FileMode.Append, FileAccess.Write ), System.Text.Encoding.UTF8);
				XmlTextWriter xmlTextWriter = new XmlTextWriter( fileAppender );
				xmlTextWriter.Formatting = Formatting.Indented;
				try
				{
					recordedAction.WriteToXml(xmlTextWriter);
				}
				finally
				{
					xmlTextWriter.Close();
				}
			}
		}

		internal void RecordCompositeActionBeginning(string compositeActionName)
		{
			// The post-increment means the tag is written only when going from level 0 to 1.
			if ( myCompositeActionLevel++ == 0 )
			{
				myCompositeActionName = compositeActionName;
				if ( myIncrementalRecordingFile != null )
				{
					StreamWriter fileAppender = new StreamWriter(myIncrementalRecordingFile.Open(
						FileMode.Append, FileAccess.Write ), System.Text.Encoding.UTF8);
					// The name is escaped before it is joined into the tag, so quotes or angle
					// brackets in it stay valid in the file.
					if ( compositeActionName != null && compositeActionName.Trim() != "" )
						fileAppender.WriteLine(
							"<CompositeAction name = \"" + SecurityElement.Escape(compositeActionName) + "\">" );
					else fileAppender.WriteLine(
							 "<CompositeAction>");
					fileAppender.Close();
				}				
			}
		}

		internal void RecordCompositeActionEnd(string compositeActionName)
		{
			Param.Check(myCompositeActionLevel > 0, "EndCompositeAction without BeginCompositeAction");
			// The closing tag is written only when the outermost level closes.
			if ( --myCompositeActionLevel == 0 )
			{
				bool compositeActionNameGiven = false;
				if ( compositeActionName != null && compositeActionName.Trim() != "" )
				{
					myCompositeActionName = compositeActionName;
					compositeActionNameGiven = true;
				}
				myRecordedActionsList.Add(new RecordedCompositeAction(myCompositeActionName,
					(RecordedAction[]) myCompositeActionsList.ToArray(typeof(RecordedAction))));
				myCompositeActionsList.Clear();

				if ( myIncrementalRecordingFile != null )
				{
					StreamWriter fileAppender = new StreamWriter(myIncrementalRecordingFile.Open(
						FileMode.Append, FileAccess.Write ), System.Text.Encoding.UTF8);
					// A given name is written as text just before the closing tag; ReadFromXml
					// picks that text up and uses it in place of the opening name.
					if ( compositeActionNameGiven )
						fileAppender.Write(SecurityElement.Escape(compositeActionName));

					fileAppender.WriteLine("</CompositeAction>");

					fileAppender.Close();
				}				
			}
		}
		public void OutputAllRecordedActionsTo(FileInfo recordingFile)
		{
			StreamWriter writerToFile = new StreamWriter(recordingFile.Open(
				FileMode.Create, FileAccess.Write ), System.Text.Encoding.UTF8);
			XmlTextWriter xmlTextWriter = new XmlTextWriter( writerToFile );
			xmlTextWriter.Formatting = Formatting.Indented;

			try
			{
				xmlTextWriter.Formatting = Formatting.Indented;
				foreach ( RecordedAction recordedAction in myRecordedActionsList )
				{
					recordedAction.WriteToXml(xmlTextWriter);
				}
			}
			finally
			{
				xmlTextWriter.Close();
			}
		}

		public void ReadAllRecordingActionsFrom( FileInfo playbackFile )
		{
			StreamReader readerFromFile = new StreamReader(playbackFile.Open(
				FileMode.Open, FileAccess.Read ), System.Text.Encoding.UTF8);
			string playbackFileContents = readerFromFile.ReadToEnd();
			readerFromFile.Close();
			// Parsing as an element fragment lets the file hold many sibling elements with no
			// root.
			XmlTextReader xmlTextReader = new XmlTextReader( playbackFileContents, XmlNodeType.Element, null );
			// With the resolver set to null, external entities and DTD references are not fetched.
			xmlTextReader.XmlResolver = null;
			xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
			try
			{
				myRecordedActionsList.Clear();
				xmlTextReader.MoveToContent();
				while ( !xmlTextReader.EOF )
				{
					RecordedAction recordedAction = RecordedActionsBuffer.ReadFromXml( xmlTextReader );
					if ( recordedAction != null )
					{
						// A cancellation is folded into the action before it by renaming that
						// action. A cancellation after any other kind of entry is dropped, and
						// indexing fails if the cancellation comes first.
						if ( recordedAction is RecordedActionCancellation )
						{
							RecordedUserAction recordedActionUpdated = myRecordedActionsList[myRecordedActionsList.Count - 1] as RecordedUserAction;
							if ( recordedActionUpdated != null )
								recordedActionUpdated.MarkAsCancelled();
						}
						else
							myRecordedActionsList.Add(recordedAction);
					}
				}
			}
			finally
			{
				xmlTextReader.Close();
			}
		}

		public RecordedAction[] RecordedActions
		{
			get
			{
				// Returns a copy, so changing the array does not change the buffer.
				RecordedAction[] theActions = new RecordedAction[myRecordedActionsList.Count];
				myRecordedActionsList.CopyTo(theActions);
				return theActions;
			}
		}

		public RecordedAction this[int index]
		{
			get
			{
				return (RecordedAction) myRecordedActionsList[index];
			}
		}

		public int Length
		{
			get
			{
				return myRecordedActionsList.Count;
			}
		}

		internal class RecordedUserAction : RecordedAction
		{
			public RecordedUserAction(UserAction action) : base( 
				"Do " + action.GetActionName(), UndoBuffer.Get.Serialize(action).Content )
			{}
			public RecordedUserAction( string name, string packagedObjectContent ) : base
				( name, packagedObjectContent )
			{}
			public override void EmitContentToXml(XmlWriter xmlWriter)
			{
				xmlWriter.WriteString(myPackagedObjectContent);
			}

			public override void Execute(ConfigurationLoader configurationLoader)
			{
				string cancellationMark = " (cancelled)";
				// This suffix is added by MarkAsCancelled. Such actions are listed during playback
				// but do nothing when executed.
				if (myName.EndsWith(cancellationMark))
					return;
				
				UndoBuffer undoBuffer = UndoBuffer.Get;
				PackagedObjects serializedUserAction = new PackagedObjects(myPackagedObjectContent);
				UserAction reconstitutedAction = undoBuffer.Deserialize(serializedUserAction) as UserAction;
				undoBuffer.Execute(reconstitutedAction);
			}

			public void MarkAsCancelled()
			{
				myName += " (cancelled)";
			}
		} // end class RecordedUserAction

		internal class RecordedUndoAction : RecordedAction
		{
			public RecordedUndoAction( string name ) : base
				( "Undo " + name, "" )
			{}
			public RecordedUndoAction( string name, string packagedObjectContent ) : base
				( name, packagedObjectContent )
			{}
			public override void Execute(ConfigurationLoader configurationLoader)
			{
				UndoBuffer.Get.Undo();
			}
		} // end class RecordedUndoAction

		internal class RecordedRedoAction : RecordedAction
		{
			public RecordedRedoAction( string name ) : base
				( "Redo " + name, "" )
			{}
			public RecordedRedoAction( string name, string packagedObjectContent ) : base
				( name, packagedObjectContent )
			{}
			public override void Execute(ConfigurationLoader configurationLoader)
			{
				UndoBuffer.Get.Redo();
			}
		} // end class RecordedRedoAction

		internal class RecordedCompositeAction : RecordedAction
		{
			public RecordedCompositeAction(string name, RecordedAction [] actions) : base
				( "Do " + name, "<Composite>" )
			{
				myNames = new String [actions.Length];
				myActions = new String [actions.Length];
				for ( int i = 0; i < actions.Length; i++ )
				{
					myNames[i] = actions[i].Name;
					myActions[i] = actions[i].ContentAsXml;
				}
				GeneratePackagedContent();
			}

			public RecordedCompositeAction(string name, String [] actionNames, string [] actions) : base
				( name, "<Composite>" )
			{
				myNames = actionNames;
				myActions = actions;
				GeneratePackagedContent();
			}
			public override void EmitContentToXml(XmlWriter xmlWriter)
			{
				// The parts go out as Action elements and the bare name as text after them, as in
				// the incremental file, so ReadFromXml reads the composite back.
				xmlWriter.WriteRaw(myPackagedObjectContent);
				xmlWriter.WriteString(myName.Substring(3));
			}

			// execution of a composite action adds the user action objects of the composites to a CompositeAction
			// it creates, and submits that to the UndoBuffer for processing as a whole, with undo's and redo's
			// set up to perform the whole transaction of multiple actions
			public override void Execute(ConfigurationLoader configurationLoader)
			{
				UndoBuffer undoBuffer = UndoBuffer.Get;
				UserAction reconstitutedAction;
				// The "Do " prefix added while reading is removed, so the CompositeAction gets the
				// bare name.
				CompositeAction doingComposite = new CompositeAction(myName.StartsWith("Do ")?myName.Substring(3):myName);
				for ( int i = 0; i < myActions.Length; i++ )
				{
					PackagedObjects serializedUserAction = new PackagedObjects(myActions[i]);
					reconstitutedAction = undoBuffer.Deserialize(serializedUserAction) as UserAction;
					doingComposite.AddUserAction(reconstitutedAction);
				}
				undoBuffer.Execute(doingComposite);
			}

			private void GeneratePackagedContent()
			{
				StringBuilder theContentBuilder = new StringBuilder();
				for ( int i = 0; i < myActions.Length; i++ )
				{
					// Each name and each sub-action's content is escaped, so it reads back as the
					// attribute and the text of its Action element.
					theContentBuilder.Append("<Action name = \"" + SecurityElement.Escape(myNames[i]) + "\">");
					theContentBuilder.Append(SecurityElement.Escape(myActions[i]));
					theContentBuilder.Append("</Action>");
				}
				myPackagedObjectContent = theContentBuilder.ToString();
			}

			private string [] myNames;
			private string [] myActions;
		} // end class RecordedCompositeAction

		internal class RecordedInitialState : RecordedAction
		{
			// when recording begins, the version is "remembered" as the name of the "user action" that is the InitialState
			public RecordedInitialState( string contentAsXml ) : base
				( "", contentAsXml )
			{ 
				// The base gets an empty name, which is then replaced by the version string.
				// ToString shows it as "Initial State, v <version>".
				myName = AvalancheVersionInfo.VersionString;
			}
			public RecordedInitialState( string name, string packagedObjectContent ) : base
				( name, packagedObjectContent )
			{ }
			public override void EmitContentToXml(XmlWriter xmlWriter)
			{
				xmlWriter.WriteString(myPackagedObjectContent);
			}

			public override string ToString()
			{
				return "Initial State, v " + myName;
			}

			public override void Execute(ConfigurationLoader configurationLoader)
			{
				configurationLoader.LoadAndInitializeConfiguration(myPackagedObjectContent);
			}
		} // end class RecordedInitialState

		internal class RecordedActionCancellation : RecordedAction
		{
			public RecordedActionCancellation( string name ) : base
				( "Cancel " + name, "" )
			{}
			public RecordedActionCancellation( string name, string packagedObjectContent ) : base
				( name, packagedObjectContent )
			{}
		} // end class RecordedActionCancellation

		// records an exception that was thrown. The name of each exception serialization package
		// is "Exception " + exceptionTypeFullName
		internal class RecordedThrownException : RecordedAction
		{
			public RecordedThrownException( Exception ex ) : base
				( "Exception " + ex.GetType().ToString(),
				UndoBuffer.Get.Serialize(ex).Content )
			{}
			public RecordedThrownException ( string name, string packagedObjectContent ) : base
				( name, packagedObjectContent )
			{}

			public override void EmitContentToXml(XmlWriter xmlWriter)
			{
				xmlWriter.WriteString(myPackagedObjectContent);
			}
			public override void Execute(ConfigurationLoader configurationLoader)
			{
				UndoBuffer undoBuffer = UndoBuffer.Get;
				PackagedObjects serializedUserAction = new PackagedObjects(myPackagedObjectContent);
				Exception reconstitutedException = undoBuffer.Deserialize(serializedUserAction) as Exception;
				// Replaying a recorded exception always throws it, ending that ExecuteNext call;
				// isSkippable lets playback skip this entry.
				throw reconstitutedException;
			}

			public override bool isSkippable()
			{
				return true;
			}
		} // end class exception

		// write an action as an xml element. The element name identifies the class to be instantiated
		// and the name of the user action that gets recorded is an attribute. Undo and Redo are treated specialy
		// because they don't have an attached user action, rather they assume the context of the previous user action
		// name and are distinguished via the "undo" or "redo" word as opposed to a serialized object tag. Full, serialized
		// user action objects are contained in one or more PackagedObjects elements. For example, a movebarplot action
		// (UserActionMoveBarPlot) is emitted by a RecordedUserAction (that wraps it) as:

		//		<UserAction name="move left">
		//			<PackagedObjects>
		//				<ObjectEntry objectType="DalleZo.Avalanche.Core.UserActionMoveBarPlot" version="1.0"
		//					fieldName="UserAction" encoding="base64" lengthAsString="56">
		//					+uopRqJcFUqs7H/7AAAAAgERRnV0dXJlU291cmNlLkF2YWxhbmNoZQAAAAAA</ObjectEntry>
		//			</PackagedObjects>
		//		</UserAction>
		public static readonly string AttributeNameForActionName = "name";
		// mechanical object needed to map between different classes and their corresponding element name in XML
		private static Hashtable ourRecordedActionTypeToElementNameMapping = new Hashtable();
		private static Hashtable ourRecordedActionElementNameToTypeMapping = new Hashtable();

		private static void AddMapping ( Type recordedActionType, string recordedActionElementName )
		{
			// Hashtable.Add throws on a duplicate key, so each type and each element name may be
			// registered only once.
			ourRecordedActionTypeToElementNameMapping.Add( recordedActionType, recordedActionElementName );
			ourRecordedActionElementNameToTypeMapping.Add( recordedActionElementName, recordedActionType );
		}

		static RecordedActionsBuffer()
		{
			// add in mappings from recorded action class type representation to action element name in XML
			AddMapping ( typeof(RecordedUserAction), "UserAction");
			AddMapping ( typeof(RecordedUndoAction), "Undo");
			AddMapping ( typeof(RecordedRedoAction), "Redo");
			AddMapping ( typeof(RecordedInitialState), "InitialState");
			AddMapping ( typeof(RecordedActionCancellation), "ActionCancelled");
			AddMapping ( typeof(RecordedThrownException), "Exception");
			AddMapping ( typeof(RecordedCompositeAction), "CompositeAction");
		}

		internal static string GetElementName(Type recordedActionType)
		{
			Param.Check(ourRecordedActionTypeToElementNameMapping.ContainsKey(recordedActionType));
			string elementName = ourRecordedActionTypeToElementNameMapping[recordedActionType] as string;
			Param.NotNull(elementName);
			return elementName;
		}

		internal static Type GetActionType(string recordedActionElementName)
		{
			Param.Check(ourRecordedActionElementNameToTypeMapping.ContainsKey(recordedActionElementName));
			Type actionType = ourRecordedActionElementNameToTypeMapping[recordedActionElementName] as Type;
			Param.NotNull(actionType);
			return actionType;
		}

		// read the xml from the xml stream and turn it into an object of concrete type RecordedAction.
		// the caller can then call the instance's Execute function, which does the needed actions
		// on either the UndoBuffer (in case of an action recorded/played back) or the ConfigurationLoader
		// (in case of a configuration recorded/played back)
		public static RecordedAction ReadFromXml(XmlReader xmlReader)
		{
			Param.Check(xmlReader.NodeType == XmlNodeType.Element);
			// Every element must carry an attribute, normally the name, except an opening
			// CompositeAction tag written without a name.
			Param.Check(xmlReader.HasAttributes || xmlReader.Name == GetElementName(typeof(RecordedCompositeAction)));
			string element = xmlReader.Name;
			Type actionType = GetActionType(element);
			string actionPackageName = xmlReader[AttributeNameForActionName];
			string actionActualContent = "";
			if ( actionType == typeof(RecordedCompositeAction) )
			{
				// we have a case of a composite action where the actual content is made up of many packaged objects
				// from many actions combined into one. pack them up into an array, and send them off to
				// construct a composite action
				actionPackageName = "Do " + actionPackageName;
				System.Collections.ArrayList actionNames   = new System.Collections.ArrayList();
				System.Collections.ArrayList actionContent = new System.Collections.ArrayList();
				// read in the start element, start reading the names and contents and end element.
				xmlReader.ReadStartElement();
				// Each child is an Action element; its first text node is taken as the content,
				// and the rest of the element is skipped.
				while (xmlReader.NodeType == XmlNodeType.Element)
				{
					actionNames.Add(xmlReader[AttributeNameForActionName]);
					xmlReader.ReadStartElement();
					actionContent.Add(xmlReader.Value);
					xmlReader.Skip();
					xmlReader.ReadEndElement();
				}
				// Trailing text before the closing tag is the name written at the end of the
				// composite, and it replaces the name from the attribute.
				if ( xmlReader.NodeType == XmlNodeType.Text )
				{
					actionPackageName = "Do " + xmlReader.Value;
					xmlReader.Skip();
				}
				xmlReader.ReadEndElement();
				// A composite with no sub-actions yields null, and ReadAllRecordingActionsFrom
				// drops it.
				if ( actionNames.Count > 0 )
					return new RecordedCompositeAction(actionPackageName,
						(string []) actionNames.ToArray(typeof(string)),
						(string []) actionContent.ToArray(typeof(string)));
				else
					return null;
			}
			else
			{
				xmlReader.ReadStartElement();
				// Elements with no text, such as Undo or Redo, keep the empty content.
				if ( !xmlReader.EOF && xmlReader.NodeType != XmlNodeType.Element )
				{
					actionActualContent = xmlReader.Value;
					xmlReader.Skip();
					xmlReader.ReadEndElement();
				}
			}
			// Every concrete action must have a public (string name, string content) constructor
			// for reading; a type without one yields null.
			System.Reflection.ConstructorInfo[] actionConstructors = actionType.GetConstructors();
			foreach ( System.Reflection.ConstructorInfo constructor in actionConstructors )
			{
				System.Reflection.ParameterInfo[] constructorParameters = constructor.GetParameters();
				if ( constructorParameters.Length == 2 && constructorParameters[0].ParameterType == typeof(string)
					&& constructorParameters[1].ParameterType == typeof(string))
				{
					object instance = constructor.Invoke(new object[]{actionPackageName, actionActualContent});
					return instance as RecordedAction;
				}
			}
			return null;
		} // end function ReadFromXml

		System.Collections.ArrayList myRecordedActionsList;
		System.Collections.ArrayList myCompositeActionsList;
		int myCompositeActionLevel;
		string myCompositeActionName;
		FileInfo myIncrementalRecordingFile;
	} // end class RecordedActionsBuffer
} // end namespace DalleZo.Utility.Undo
