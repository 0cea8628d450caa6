using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Globalization;

namespace DalleZo.Utility
{
	/// <summary>
	/// Utility class for writing XML documents.
	/// </summary>
	public class EasyXmlWriter : IEasyXmlSymmetricRW
	{
		#region Construction

		/// <summary>
		/// Constructs a default XML writer.
		/// </summary>
		public EasyXmlWriter() : this(false)
		{
		}

		/// <summary>
		/// The stack holds the elements opened by BeginWriteNode; when it is empty the document
		/// itself is the current node, so the first BeginWriteNode creates the root element.
		/// </summary>
		XmlDocument myDoc = new XmlDocument();
		Stack myStack = new Stack();
		/// <summary>
		/// Kept even when it is not appended, so the Encoding property can still read and change
		/// it.
		/// </summary>
		XmlDeclaration myXmlDeclaration;

		/// <summary>
		/// Constructs an XML writer which allows to specify whether it will
		/// generate the XML declaration or not (usually, you want it, but
		/// for nested objects doing serialization, you do not want it, of
		/// course, if an empty writer is passed from outside). In this case, the
		/// root node is not added, so that it can be done manually.
		/// </summary>
		/// <param name="useXmlDeclaration">Whether to use XML declaraion or not.</param>
		public EasyXmlWriter(bool useXmlDeclaration)
		{
			// create the XML declaration
			this.myXmlDeclaration = myDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
			
			// add the XML declaration to the document, if the caller wants it
			if (useXmlDeclaration)
				myDoc.AppendChild(myXmlDeclaration);
		}

		/// <summary>
		/// Constructs an XML writer which will initially contain only specified node
		/// as its root.
		/// </summary>
		/// <param name="rootName"></param>
		public EasyXmlWriter(string rootName) : this()
		{
			// Opens the root without a matching EndWriteNode, so later calls add children under
			// the root rather than to the document.
			Param.NotEmpty(rootName);

			this.BeginWriteNode(rootName);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Allows to get or change the encoding specified by the XML declaration.
		/// </summary>
		public string Encoding
		{
			get
			{
				return myXmlDeclaration.Encoding;
			}
			// The setter changes the declaration object itself, so the new encoding shows up in
			// Xml only when the declaration was appended by the constructor.
			[ParametersChecked]
			set
			{
				myXmlDeclaration.Encoding = value;
			}
		}
		
		#endregion

		#region IEasyXmlWriter members

		/// <summary>
		/// Adds specified node with the specified value to the current node.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="value"></param>
		public void AddNode(string nodeName, string value)
		{
			Param.NotEmpty(nodeName);
			Param.NotNull(value);

			// create a node object
			XmlElement newElt = myDoc.CreateElement(nodeName);
			// set the inner text of it
			newElt.InnerText = value;
			// add it to the top node
			this.TopNode.AppendChild(newElt);
		}

		/// <summary>
		/// Adds specified node with the specified value to the current node.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="intValue">Integer value</param>
		[ParametersChecked]
		public void AddNode(string nodeName, int intValue)
		{
			// Invariant culture keeps the text parseable by the reader whatever the current
			// culture is.
			this.AddNode(nodeName, intValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Adds a node if the specified value is not null.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="value"></param>
		public void AddNodeIfNotNull(string nodeName, string value)
		{
			Param.NotEmpty(nodeName);

			// An empty string still produces an empty element; only null is skipped.
			if (value != null) this.AddNode(nodeName, value);
		}

		/// <summary>
		/// Adds a node if the specified value is not empty.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="value"></param>
		public void AddNodeIfNotEmpty(string nodeName, string value)
		{
			Param.NotEmpty(nodeName);

			if (value != null && value.Length > 0) this.AddNode(nodeName, value);
		}

		/// <summary>
		/// Starts writing node.
		/// </summary>
		/// <param name="nodeName"></param>
		public void BeginWriteNode(string nodeName)
		{
			Param.NotEmpty(nodeName);

			// The element is appended before it is pushed, so it becomes a child of the node that
			// was current until now.
			XmlElement newElt = myDoc.CreateElement(nodeName);
			this.TopNode.AppendChild(newElt);
			myStack.Push(newElt);
		}

		/// <summary>
		/// Ends writing node.
		/// </summary>
		public void EndWriteNode()
		{
			// Pops without checking, so every call must match an earlier BeginWriteNode; an extra
			// call throws because the stack is empty.
			myStack.Pop();
		}

		/// <summary>
		/// An interface wrapper over <see cref="BeginWriteNode(string)"/> and
		/// <see cref="EndWriteNode"/> methods allowing to call
		/// <see cref="BeginWriteNode(string)"/> with
		/// <code>using block</code> feature of .NET
		/// </summary>
		/// <param name="nodeName"></param>
		/// <list type="number">
		/// <item>Easy writing of arbitrary data to XML:
		/// <code>
		/// using (var nodeBlock = writer.AutoWriteNode("MyNode"))
		/// {
		///     writer.AddNode("ChildNode", "ChildValue");
		/// }
		/// </code>
		/// </item>
		/// </list>
		public IDisposable AutoWriteNode(string nodeName)
		{
			Param.NotEmpty(nodeName);

			return new WriteBlock(this, nodeName);
		}
		
		/// <summary>
		/// Sets a string <paramref name="attrValue"/> attribute with the specified
		/// string <paramref name="attrName"/> for the current node.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="attrValue"></param>
		public void SetAttribute(string attrName, string attrValue)
		{
			Param.NotEmpty(attrName);
			Param.NotNull(attrValue);

			// TopElement is null while no node is open, because the document is not an XmlElement,
			// so attributes can only be set inside a node.
			this.TopElement.SetAttribute(attrName, attrValue);
		}

		/// <summary>
		/// Sets an integer attribute with the specified string <paramref name="attrName"/>
		/// for the current node. The string representation of <paramref name="attrIntValue"/>
		/// will be stored as the value.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="attrIntValue"></param>
		public void SetAttribute(string attrName, int attrIntValue)
		{
			Param.NotEmpty(attrName);

			this.TopElement.SetAttribute(attrName,
				attrIntValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets a string <paramref name="attrValue"/> attribute with the specified
		/// string <paramref name="attrName"/>, but only if the specified value is
		/// not null. 
		/// </summary>
		public void SetAttributeIfNotNull(string attrName, string attrValue)
		{
			Param.NotEmpty(attrName);

			if (attrValue != null)
				this.TopElement.SetAttribute(attrName, attrValue);
		}

		/// <summary>
		/// Sets a string <paramref name="attrValue"/> attribute with the specified
		/// string <paramref name="attrName"/>, but only if the specified value is
		/// not an empty string.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="attrValue"></param>
		public void SetAttributeIfNotEmpty(string attrName, string attrValue)
		{
			Param.NotEmpty(attrName);

			if (attrValue != null && attrValue.Length > 0)
				this.TopElement.SetAttribute(attrName, attrValue);
		}

		/// <summary>
		/// Sets the value of the current node to the specified one.
		/// </summary>
		/// <param name="value"></param>
		public void SetValue(string value)
		{
			Param.NotNull(value);
			
			// Setting InnerText replaces every child already added to the current node.
			this.TopElement.InnerText = value;
		}
		
		/// <summary>
		/// Sets the value of the current node to the specified one.
		/// </summary>
		/// <param name="intValue"></param>
		public void SetValue(int intValue)
		{
			this.SetValue(intValue.ToString(CultureInfo.InvariantCulture));
		}
		#endregion

		#region Easy creation of node members

		/// <summary>
		/// A very easy way in C# to write nodes from C# objects, providing
		/// that they implement one of the EasyRW interfaces: IEasyXmlTarget or
		/// IEasyXmlSymmetricTarget.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		public void EasyWriteNode(string nodeName, IEasyXmlTarget target)
		{
			Param.NotNull(nodeName, target);

			// Target.Write runs between Begin and End, so whatever it adds lands inside the new
			// node; if it throws, the node stays open.
			this.BeginWriteNode(nodeName);
			target.Write(this);
			this.EndWriteNode();
		}

		/// <summary>
		/// A very easy way in C# to write nodes from C# objects, providing
		/// that they implement one of the EasyRW interfaces: IEasyXmlTarget or
		/// IEasyXmlSymmetricTarget.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		public void EasyWriteNode(string nodeName, IEasyXmlSymmetricTarget target)
		{
			Param.NotNull(nodeName, target);

			this.BeginWriteNode(nodeName);
			target.ReadOrWrite(this);
			this.EndWriteNode();
		}

		#endregion

		#region Xml

		/// <summary>
		/// Gets the Xml string for the document.
		/// </summary>
		public string Xml
		{
			get
			{
				// Includes the XML declaration only when the constructor was told to append it.
				return myDoc.OuterXml;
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

				// Only XmlElement objects are pushed, so the cast does not yield null here.
				return myStack.Peek() as XmlNode;
			}
		}
		#endregion

		#region IEasyXmlSymmetricRW Members

		/// <summary>
		/// Serializes the value of the current node.
		/// </summary>
		/// <param name="nodeValue"></param>
		public void RWValue(ref string nodeValue)
		{
			// The writer treats a null value as an error, whereas RWNode and RWAttribute skip null
			// and empty values.
			Param.NotNull(nodeValue);

			this.SetValue(nodeValue);
		}

		/// <summary>
		/// Serializes the value of the current node.
		/// </summary>
		/// <param name="nodeIntValue"></param>
		[ParametersChecked]
		public void RWValue(ref int nodeIntValue)
		{
			this.SetValue(nodeIntValue);
		}

		/// <summary>
		/// Serializes the specified node.
		/// </summary>
		/// <param name="nodeValue"></param>
		public void RWNode(string nodeName, ref string nodeValue)
		{
			Param.NotEmpty(nodeName);

			// Empty strings are skipped as well as null, so the reader reads such a value back as
			// null, not "".
			this.AddNodeIfNotEmpty(nodeName, nodeValue);
		}

		/// <summary>
		/// Serializes the specified node.
		/// </summary>
		/// <param name="nodeIntValue"></param>
		public void RWNode(string nodeName, ref int nodeIntValue)
		{
			Param.NotEmpty(nodeName);

			this.AddNode(nodeName, nodeIntValue);
		}

		/// <summary>
		/// Serializes a node which is itself an 'easy' object.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		public void RWNode(string nodeName, IEasyXmlTarget target)
		{
			Param.NotEmpty(nodeName);
			Param.NotNull(target);

			this.EasyWriteNode(nodeName, target);
		}

		/// <summary>
		/// Serializes a node which is itself an 'easy' object.
		/// </summary>
		/// <param name="nodeName"></param>
		/// <param name="target"></param>
		public void RWNode(string nodeName, IEasyXmlSymmetricTarget target)
		{
			Param.NotEmpty(nodeName);
			Param.NotNull(target);

			this.EasyWriteNode(nodeName, target);
		}

		/// <summary>
		/// Serializes the specified attribute.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="attrValue"></param>
		public void RWAttribute(string attrName, ref string attrValue)
		{
			Param.NotEmpty(attrName);
			
			// As with RWNode, an empty value writes no attribute, and the reader returns null for
			// it.
			this.SetAttributeIfNotEmpty(attrName, attrValue);
		}

		/// <summary>
		/// Serializes the specified attribute.
		/// </summary>
		/// <param name="attrName"></param>
		/// <param name="attrIntValue"></param>
		public void RWAttribute(string attrName, ref int attrIntValue)
		{
			Param.NotEmpty(attrName);
			
			this.SetAttribute(attrName, attrIntValue);
		}

		/// <summary>
		/// A wrapper over the <see cref="BeginWriteNode"/> / <see cref="EndWriteNode"/>
		/// which easily supports exitting a block using one of the flow methods
		/// like <code>return</code>.
		/// </summary>
		private class WriteBlock : IDisposable
		{
			#region Lifecycle
			
			/// <summary>
			/// Constructs the write block for the specified writer
			/// and node name.
			/// </summary>
			/// <param name="writer"></param>
			/// <param name="nodeName"></param>
			public WriteBlock(EasyXmlWriter writer, string nodeName)
			{
				myWriter = writer;
				// The node is opened in the constructor, so the using block starts inside it.
				myWriter.BeginWriteNode(nodeName);
			}

			#endregion

			#region Members

			/// <summary>
			/// Write node block a reused <code>using</code> statement, this
			/// method will run the <see cref="EasyXmlWriter.EndWriteNode"/>
			/// if it has not been called before (it will not perform a double
			/// call).
			/// </summary>
			public void Dispose()
			{
				if (myWriter != null)
				{
					myWriter.EndWriteNode();
					// Clearing the writer makes a second Dispose do nothing, so EndWriteNode is
					// called at most once.
					myWriter = null;
				}
			}
			
			/// <summary>
			/// Gets the writer corresponding to this block.
			/// </summary>
			public EasyXmlWriter Writer
			{
				get
				{
					return myWriter;
				}
			}

			#endregion

			#region Object state

			EasyXmlWriter myWriter;
			#endregion
		}
		#endregion
	}
}
