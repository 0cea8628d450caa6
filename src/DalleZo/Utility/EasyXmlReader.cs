using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Globalization;

namespace DalleZo.Utility
{
	/// <summary>
	/// Utility class for reading XML documents.
	/// </summary>
	public class EasyXmlReader : IEasyXmlSymmetricRW
	{
		#region Static helper methods

		/// <summary>
		/// Creates a <see cref="EasyXmlReader"/> from the specified
		/// XML string.
		/// </summary>
		/// <remarks>
		/// The obtained easy reader can be asked to read any node in the XML
		/// document. To read a sub node bopundary, use <see cref="BeginReadNode(string)"/>
		/// and <see cref="EndReadNode"/> explicitly.
		/// </remarks>
		/// <list type="number">
		/// <item>Easy reading of arbitrary data from XML:
		/// <code>
		///		class MyReadableClass : IEasyXmlTarget
		///		{
		///			public void Read(EasyXmlReader rd) // code your reading procedure here
		///			{
		///				using (var nodeBlock = reader.AutoReadNode("MyNode"))
		///				{
		///					if (!nodeBlock.IsOK) return;
		///					
		///					// actual reading process is described here ...
		///					var val = rd.ReadNode("ChildValue");
		///				}
		///			}
		///		}
		///		reader.EasyReadNode(new MyReadableClass());
		/// </code>
		/// </item>
		/// </list>
		/// <param name="xml"></param>
		public static EasyXmlReader FromXml(string xml)
		{
			// Param checks run before the reader is built, so a bad argument never produces a
			// half-loaded reader.
			Param.NotEmpty(xml);

            EasyXmlReader reader = new EasyXmlReader();
			reader.LoadXml(xml);
			return reader;
		}

		/// <summary>
		/// Creates a <see cref="EasyXmlReader"/> from the specified
		/// XML file name.
		/// </summary>
		/// <remarks>
		/// The obtained easy reader can be asked to read any node in the XML
		/// document. To read a sub node bopundary, use <see cref="BeginReadNode(string)"/>
		/// and <see cref="EndReadNode"/> explicitly.
		/// </remarks>
		/// <list type="number">
		/// <item>Easy reading of arbitrary data from XML:
		/// <code>
		///		class MyReadableClass : IEasyXmlTarget
		///		{
		///			public void Read(EasyXmlReader rd) // code your reading procedure here
		///			{
		///				using (var nodeBlock = reader.AutoReadNode("MyNode"))
		///				{
		///					if (!nodeBlock.IsOK) return;
		///					
		///					// actual reading process is described here ...
		///					var val = rd.ReadNode("ChildValue");
		///				}
		///			}
		///		}
		///		reader.EasyReadNode(new MyReadableClass());
		/// </code>
		/// </item>
		/// </list>
		/// <param name="fileName"></param>
		public static EasyXmlReader FromFile(string fileName)
		{
			Param.NotEmpty(fileName);

            EasyXmlReader reader = new EasyXmlReader();
			reader.LoadFile(fileName);
			return reader;
		}

		/// <summary>
		/// Creates a <see cref="EasyXmlReader"/> from the specified
		/// XML stream.
		/// </summary>
		/// <remarks>
		/// The obtained easy reader can be asked to read any node in the XML
		/// document. To read a sub node bopundary, use <see cref="BeginReadNode(string)"/>
		/// and <see cref="EndReadNode"/> explicitly.
		/// </remarks>
		/// <list type="number">
		/// <item>Easy reading of arbitrary data from XML:
		/// <code>
		///		class MyReadableClass : IEasyXmlTarget
		///		{
		///			public void Read(EasyXmlReader rd) // code your reading procedure here
		///			{
		///				using (var nodeBlock = reader.AutoReadNode("MyNode"))
		///				{
		///					if (!nodeBlock.IsOK) return;
		///					
		///					// actual reading process is described here ...
		///					var val = rd.ReadNode("ChildValue");
		///				}
		///			}
		///		}
		///		reader.EasyReadNode(new MyReadableClass());
		/// </code>
		/// </item>
		/// </list>
		/// <param name="stream"></param>
		public static EasyXmlReader FromStream(Stream stream)
		{
			Param.NotNull(stream);

			EasyXmlReader reader = new EasyXmlReader();
			reader.LoadStream(stream);
			return reader;
		}

		#endregion

		#region Construction

		/// <summary>
		/// Private constructor; use a static helper method 
		/// (<see cref="FromXml"/> instead).
		/// </summary>
		private EasyXmlReader()
		{
		}
		
		#endregion

		#region LoadSource helper methods

		void LoadXml(string xml)
		{
			// Any XmlException from parsing reaches the caller of the factory method unchanged.
			myDoc.LoadXml(xml);
		}
		void LoadFile(string fileName)
		{
			myDoc.Load(fileName);
		}

		void LoadStream(Stream inStream)
		{
			myDoc.Load(inStream);
		}
		#endregion
		
		#region Properties

		/// <summary>
		/// Gets the reader XML declaration object (or null if it could not be retrieved).
		/// </summary>
		private XmlDeclaration XmlDeclaration
		{
			get
			{
				// myDoc is created by the field initializer, so only FirstChild can really be
				// missing here.
				if (myDoc == null)
					return null;
				if (myDoc.FirstChild == null)
					return null;
				// A declaration can only be the first child, so a document without one reports a
				// null Encoding.
				if (myDoc.FirstChild.NodeType != XmlNodeType.XmlDeclaration)
					return null;

				return myDoc.FirstChild as XmlDeclaration;
			}
		}

		/// <summary>
		/// Gets the encoding specified in the XML declaration of the document.
		/// </summary>
		public string Encoding
		{
			get
			{
				if (this.XmlDeclaration == null) return null;

				return this.XmlDeclaration.Encoding;
			}
		}

		#endregion

		#region IEasyXmlReader members

		/// <summary>
		/// Starts reading node. Note that node begin is actually placed
		/// onto a stack, so that following calls (e.g. to <see cref="ReadNode(string)"/>)
		/// refer to the child nodes, to resume from your reading, just
		/// call <see cref="EndReadNode"/> (note carefully order of calls).
		/// </summary>
		/// <returns>True if a child node has been entered.</returns>
		public bool BeginReadNode()
		{
			// Skips text, comments and other non-element nodes and enters the first element child;
			// the node that was current stays below it on the stack.
			XmlNode node = this.TopNode.FirstChild;
			while (true)
			{
				if (node == null)
					return false;
				if (node as XmlElement != null)
					break;

				node = node.NextSibling;
			}
			
			myStack.Push(node);

			return true;
		}

		/// <summary>
		/// Starts reading node. Note that node begin is actually placed
		/// onto a stack, so that following calls (e.g. to <see cref="ReadNode(string)"/>)
		/// refer to the child nodes, to resume from your reading, just
		/// call <see cref="EndReadNode"/> (note carefully order of calls).
		/// </summary>
		/// <param name="nodeName"></param>
		/// <returns>True if the child node has been entered.</returns>
		public bool BeginReadNode(string nodeName)
		{
			Param.NotEmpty(nodeName);

			// The XmlNode indexer returns only the first child element with this name; later ones
			// with the same name are reached through NextNode(string).
			XmlElement child = this.TopNode[nodeName];
			if (child == null)
				return false;
			
			myStack.Push(child);

			return true;
		}

		/// <summary>
		/// Tries to move to the next node on the same level. The previous one
		/// is not exited (even if it was entered).
		/// </summary>
		/// <returns></returns>
		public bool NextNode()
		{
			// This looks at siblings of the current node, so a node must already have been
			// entered; on the document itself NextSibling is null and the method returns false.
			XmlNode node = this.TopNode.NextSibling;
			while (true)
			{
				if (node == null)
					return false;
				if (node as XmlElement != null)
					break;

				node = node.NextSibling;
			}
			
			// Pop and Push replace the entered node in place, so one EndReadNode still leaves the
			// level, no matter how many siblings were visited.
			myStack.Pop();
			myStack.Push(node);

			return true;
		}

		/// <summary>
		/// Tries to move to the next node with the same name on the same level.
		/// </summary>
		/// <returns></returns>
		public bool NextNode(string nodeName)
		{
			Param.NotEmpty(nodeName);

			XmlNode node = this.TopNode.NextSibling;
			while (true)
			{
				if (node == null)
					return false;
				// Compares Name, which includes any prefix, so a prefixed element does not match
				// the bare local name.
				if (node as XmlElement != null && node.Name == nodeName)
					break;

				node = node.NextSibling;
			}
			
			myStack.Pop();
			myStack.Push(node);

			return true;
		}

		/// <summary>
		/// Ends reading node. The node will not be read any more. If you
		/// want to resume from the place you have read, call this method explicitly.
		/// </summary>
		public void EndReadNode()
		{
			// Like the writer, this pops without checking, so it must match a successful
			// BeginReadNode and never follow a failed one.
			myStack.Pop();
		}

		/// <summary>
		/// An interface wrapper over <see cref="BeginReadNode()"/> and
		/// <see cref="EndReadNode"/> methods allowing to call
		/// <see cref="BeginReadNode()"/> with
		/// <code>using block</code> feature of .NET
		/// </summary>
		/// <list type="number">
		/// <item>Easy reading of arbitrary data from XML:
		/// <code>
		///		class MyReadableClass : IEasyXmlTarget
		///		{
		///			public void Read(EasyXmlReader rd) // code your reading procedure here
		///			{
		///				using (var nodeBlock = reader.AutoReadNode())
		///				{
		///					if (!nodeBlock.IsOK) return;
		///					
		///					// actual reading process is described here ...
		///					var val = rd.ReadNode("ChildValue");
		///				}
		///			}
		///		}
		///		reader.EasyReadNode(new MyReadableClass());
		/// </code>
		/// </item>
		/// </list>
		public IDisposable AutoReadNode()
		{
			// The block remembers whether entry succeeded and ends the node only in that case,
			// which keeps the stack balanced when no element exists.
			return new ReadBlock(this);
		}

		/// <summary>
		/// An interface wrapper over <see cref="BeginReadNode(string)"/> and
		/// <see cref="EndReadNode"/> methods allowing to call
		/// <see cref="BeginReadNode(string)"/> with
		/// <code>using block</code> feature of .NET
		/// </summary>
		public IDisposable AutoReadNode(string nodeName)
		{
			Param.NotEmpty(nodeName);

			return new ReadBlock(this, nodeName);
		}

		/// <summary>
		/// A very easy way in C# to read definitions from XML works. Just
		/// implement <see cref="IEasyXmlTarget"/> and call this method
		/// providing also the node name.
		/// </summary>
		/// <remarks>
		/// The method returns true if the target was successfully read;
		/// false if no node with such name exists or none could be entered.
		/// </remarks>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public bool EasyReadNode(string nodeName, IEasyXmlTarget target)
		{
			Param.NotNull(nodeName, target);

			// Returns before calling the target when the node is missing, so the target keeps its
			// prior state.
			if (!this.BeginReadNode(nodeName))
				return false;

			target.Read(this);
			this.EndReadNode();
			return true;
		}

		/// <summary>
		/// A very easy way in C# to read definitions from XML works. Just
		/// implement <see cref="IEasyXmlTarget"/> and call this method
		/// providing also the node name.
		/// </summary>
		/// <remarks>
		/// The method returns true if the target was successfully read;
		/// false if no node with such name exists or none could be entered.
		/// </remarks>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public bool EasyReadNode(string nodeName, IEasyXmlSymmetricTarget target)
		{
			Param.NotNull(nodeName, target);

			if (!this.BeginReadNode(nodeName))
				return false;

			target.ReadOrWrite(this);
			this.EndReadNode();
			return true;
		}

		#endregion

		#region Members for working with the current node

		/// <summary>
		/// Gets the name of the current node.
		/// </summary>
		public string Name
		{
			// TopElement is null at document level, so Name, Value and the attribute members throw
			// until a node has been entered.
			get {return this.TopElement.Name; }
		}

		/// <summary>
		/// Gets the pure value of the current node.
		/// </summary>
		public string Value
		{
			get {return this.TopElement.InnerText; }
		}

		/// <summary>
		/// Gets the integer value of the current node (0 if it cannot be parsed).
		/// </summary>
		public int IntValue
		{
			get {
				// Any parse failure, including empty text or overflow, gives 0, so a stored 0 and
				// a bad value cannot be told apart.
				try
				{
					return int.Parse(this.Value,
						CultureInfo.InvariantCulture); }
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Gets the raw XML of the current node (its child nodes).
		/// </summary>
		public string InnerXml
		{
			// Unlike Value, InnerXml and OuterXml use TopNode and so also work on the whole
			// document.
			get {return this.TopNode.InnerXml; }
		}

		/// <summary>
		/// Gets the raw XML of the current node, i.e. with all its children
		/// nodes.
		/// </summary>
		public string OuterXml
		{
			get { return this.TopNode.OuterXml; }
		}
		
		/// <summary>
		/// Gets the array with all names of all child nodes. If zero length
		/// array is returned, then there are no child nodes.
		/// </summary>
		public string[] NodeNames
		{
			get
			{
				ArrayList result = new ArrayList();
				// Only element children are listed; duplicate names appear once per element, in
				// document order.
				foreach (XmlNode node in this.TopNode.ChildNodes)
				{
					if (node as XmlElement != null)
						result.Add(node.Name);
				}
				return (string[])result.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Reads the node and returns its value (the default value is returned if there is no such node).
		/// </summary>
		/// <param name="nodeName"></param>
		public string SafeReadNode(string nodeName,
			string defaultValue)
		{
			Param.NotEmpty(nodeName);

			// If an element exists but is empty, its InnerText "" is returned instead of the
			// default.
			XmlElement child = this.TopNode[nodeName];
			if (child == null)
				return defaultValue;

			return child.InnerText;
		}

		/// <summary>
		/// Reads the node and returns its integer value (the default value is returned if there
		/// is no such node or its value cannot be parsed).
		/// </summary>
		/// <param name="nodeName"></param>
		public int SafeReadIntNode(string nodeName,
			int defaultIntValue)
		{
			Param.NotEmpty(nodeName);

			// A null default marks a missing node, so it cannot be mixed up with an empty one.
			string str = this.SafeReadNode(nodeName, null);
			if (str == null)
				return defaultIntValue;

			try
			{
				return int.Parse(str,
					CultureInfo.InvariantCulture);
			}
			catch
			{
				return defaultIntValue;
			}
		}

		/// <summary>
		/// Checks whether the specified child node exists.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <returns></returns>
		public bool ContainsNode(string nodeName)
		{
			Param.NotEmpty(nodeName);

			return this.TopNode[nodeName] != null;
		}

		/// <summary>
		/// Reads the node and returns its value.
		/// </summary>
		/// <param name="nodeName"></param>
		public string ReadNode(string nodeName)
		{
			Param.NotEmpty(nodeName);
			// Throws NullReferenceException when the child is missing; use SafeReadNode when the
			// node is optional.
			return this.TopNode[nodeName].InnerText;
		}

		/// <summary>
		/// Reads the node and returns its integer value.
		/// </summary>
		/// <param name="nodeName"></param>
		[ParametersChecked]
		public int ReadIntNode(string nodeName)
		{
			return int.Parse(this.ReadNode(nodeName),
				CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// Retrieves the array of all attribute names defined for
		/// the current node.
		/// </summary>
		public string[] AttributeNames
		{
			get
			{
				ArrayList result = new ArrayList();
				foreach (XmlAttribute node in this.TopElement.Attributes)
				{
					result.Add(node.Name);
				}
				return (string[])result.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Gets whether the current node contains attribute(s) with the specified name.
		/// </summary>
		/// <param name="attrName"></param>
		public bool ContainsAttribute(string attrName)
		{
			Param.NotEmpty(attrName);
			return this.TopElement.HasAttribute(attrName);
		}

		/// <summary>
		/// Gets the first attribute with the specified name for the current node.
		/// </summary>
		/// <param name="attrName"></param>
		public string ReadAttribute(string attrName)
		{
			Param.NotEmpty(attrName);
			// GetAttribute returns "" for a missing attribute, so this cannot tell a missing
			// attribute from an empty one; SafeReadAttribute can.
			return this.TopElement.GetAttribute(attrName);
		}

		/// <summary>
		/// Gets the integer value of the first attribute with the specified name for the current node.
		/// </summary>
		/// <param name="attrName"></param>
		[ParametersChecked]
		public int ReadIntAttribute(string attrName)
		{
			// A missing attribute gives "", which int.Parse rejects with a FormatException.
			return int.Parse(this.ReadAttribute(attrName),
				CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Safely reads the value of the first found attribute node with the
		/// specified name defined for the current node. If there is no such
		/// node, the specified default value is returned.
		/// </summary>
		/// <param name="attrName"></param>
		public string SafeReadAttribute(string attrName, string defaultValue)
		{
			Param.NotEmpty(attrName);

			// Checking first lets the default stand for a missing attribute, since ReadAttribute
			// would return "".
			if (!this.ContainsAttribute(attrName))
				return defaultValue;

			return this.ReadAttribute(attrName);
		}

		/// <summary>
		/// Safely reads the integer value of the first found attribute node
		/// with the specified name defined for the current node. If there is
		/// no such node, the specified default value is returned.
		/// </summary>
		/// <param name="attrName"></param>
		public int SafeReadIntAttribute(string attrName, int defaultIntValue)
		{
			Param.NotEmpty(attrName);

			string str = this.SafeReadAttribute(attrName, null);
			if (str == null)
				return defaultIntValue;

			try
			{
				return int.Parse(str,
					CultureInfo.InvariantCulture);
			}
			catch
			{
				return defaultIntValue;
			}
		}

		#endregion

		#region Private members

		private XmlElement TopElement
		{
			get
			{
				return this.TopNode as XmlElement;
			}
		}

		private XmlNode TopNode
		{
			get
			{
				if(myStack.Count == 0)
					return myDoc;

				return myStack.Peek() as XmlNode;
			}
		}

		XmlDocument myDoc = new XmlDocument();
		Stack myStack = new Stack();
		#endregion

		#region IEasyXmlSymmetricRW members (covered by IEasyXmlReader)

		/// <summary>
		/// Serializes the value of the current node.
		/// </summary>
		/// <param name="nodeValue"></param>
		[ParametersChecked]
		public void RWValue(ref string nodeValue)
		{
			// The reader fills ref values from the current node; the incoming value is ignored.
			nodeValue = this.Value;
		}

		/// <summary>
		/// Serializes the value of the current node.
		/// </summary>
		/// <param name="nodeIntValue"></param>
		[ParametersChecked]
		public void RWValue(ref int nodeIntValue)
		{
			nodeIntValue = this.IntValue;
		}

		/// <summary>
		/// Reads the specified node.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="nodeValue"></param>
		public void RWNode(string nodeName, ref string nodeValue)
		{
			Param.NotEmpty(nodeName);

			// A missing node sets the caller's value to null, overwriting whatever it held.
			nodeValue = this.SafeReadNode(nodeName, null);
		}

		/// <summary>
		/// Reads the specified node.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="nodeIntValue"></param>
		public void RWNode(string nodeName, ref int nodeIntValue)
		{
			Param.NotEmpty(nodeName);

			// A missing or unparseable node sets the caller's value to 0, not leaving it as it
			// was.
			nodeIntValue = this.SafeReadIntNode(nodeName, 0);
		}

		/// <summary>
		/// Reads a node which is itself an 'easy' object.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		public void RWNode(string nodeName, IEasyXmlTarget target)
		{
			Param.NotEmpty(nodeName);
			Param.NotNull(target);

			this.EasyReadNode(nodeName, target);
		}

		/// <summary>
		/// Reads a node which is itself an 'easy' object.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		public void RWNode(string nodeName, IEasyXmlSymmetricTarget target)
		{
			Param.NotEmpty(nodeName);
			Param.NotNull(target);

			this.EasyReadNode(nodeName, target);
		}

		/// <summary>
		/// Reads the specified attribute.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="attrValue"></param>
		public void RWAttribute(string attrName, ref string attrValue)
		{
			Param.NotEmpty(attrName);

			attrValue = this.SafeReadAttribute(attrName, null);
		}

		/// <summary>
		/// Reads the specified attribute.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="attrIntValue"></param>
		public void RWAttribute(string attrName, ref int attrIntValue)
		{
			Param.NotEmpty(attrName);

			attrIntValue = this.SafeReadIntAttribute(attrName, 0);
		}

		/// <summary>
		/// A wrapper over the <see cref="BeginReadNode()"/> / <see cref="EndReadNode"/>
		/// which easily supports exitting a block using one of the flow methods
		/// like <code>return</code>.
		/// </summary>
		private class ReadBlock : IDisposable
		{
			#region Lifecycle

			/// <summary>
			/// Constructs a read block surrounding method block.
			/// 
			/// <returns>True if the node has been successfully entered; otherwise,
			/// if you subsequently call a <see cref="EasyXmlReader"/> then
			/// you read values of the parent node, not the current node.</returns>
			/// </summary>
			/// <param name="reader"></param>
			public ReadBlock(EasyXmlReader reader)
			{
				myReader = reader;
				// A null reader gives a block that is never OK, so Dispose does nothing and the
				// stack is left alone.
				myIsOk = myReader != null ? myReader.BeginReadNode() : false;
			}

			
			/// <summary>
			/// Constructs a read block surrounding method block.
			/// 
			/// <returns>True if the node has been successfully entered; otherwise,
			/// if you subsequently call a <see cref="EasyXmlReader"/> then
			/// you read values of the parent node, not the current node.</returns>
			/// </summary>
			/// <param name="reader"></param>
			/// <param name="nodeName"></param>
			public ReadBlock(EasyXmlReader reader, string nodeName)
			{
				myReader = reader;
				myIsOk = myReader != null ? myReader.BeginReadNode(nodeName) : false;
			}

			#endregion

			#region Members

			/// <summary>
			/// If the <see cref="EasyXmlReader.EndReadNode"/> has not been
			/// called before (in a double-call prevention manner), it will
			/// be called from here - method invoked implicitly while the
			/// method block (<code>using</code>) exits.
			/// </summary>
			public void Dispose()
			{
				// Ends the node only when entry succeeded; popping after a failed entry would
				// leave the parent instead.
				if (myReader != null && myIsOk)
				{
					myReader.EndReadNode();
					myReader = null;
				}
			}
			
			/// <summary>
			/// Gets the reader corresponding to this read block.
			/// </summary>
			public EasyXmlReader Reader
			{
				get
				{
					return myReader;
				}
			}

			/// <summary>
			/// Gets whether the service block is running OK - the node has been
			/// entered; or it's not OK - the node has not been entered before you
			/// had read the value.
			/// </summary>
			public bool IsOK
			{
				get
				{
					// Becomes false after Dispose, since Dispose clears the reader.
					return myReader != null && myIsOk;
				}
			}
			#endregion

			#region Object state

			private bool myIsOk;
			private EasyXmlReader myReader;
			#endregion
		}
		#endregion
	}
}
