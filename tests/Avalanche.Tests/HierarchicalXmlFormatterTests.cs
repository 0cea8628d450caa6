/*
 * Checks that HierarchicalXmlFormatter round-trips values. A writer goes through BeginWrite, one
 * Serialize call per value and EndWrite, and its ContentAsXml is handed to a new reader. That
 * reader's BeginRead, Deserialize calls and EndRead return the values in the order they were
 * written. Fields, arrays, enums, non-serialized fields, back references, struct values, nulls and
 * collection fields are covered, as is the stream parser stopping at a zero byte.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class HierarchicalXmlFormatterTests
	{
		private enum Side { Buy, Sell }

		/// <summary>
		/// Parent and Child let one Leg refer to another that is still being written, so the graph
		/// holds a cycle.
		/// </summary>
		[Serializable]
		private class Leg
		{
			public string Symbol;
			public double Price;
			public int[] Sizes;
			public Side Side;
			public Leg Parent;
			public Leg Child;
			/// <summary>
			/// NonSerialized, so reading gives the field's default 0 and not the 7 set before
			/// writing.
			/// </summary>
			[NonSerialized] public int Transient;
		}

		[Fact]
		public void ObjectGraphIsWrittenAndReadBackInOrder()
		{
			// The symbol holds the XML-special characters <, & and >, and Sizes holds a negative
			// value, so escaping and signs are both checked.
			Leg root = new Leg { Symbol = "ES H5 <&>", Price = 1234.25, Sizes = new int[] { 1, -2, 3 }, Side = Side.Sell, Transient = 7 };
			// The child points back to root, closing a cycle that the reader must rebuild as one
			// instance.
			root.Child = new Leg { Symbol = "ES M5", Price = -0.5, Parent = root };

			HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
			writer.BeginWrite();
			writer.Serialize(root, "Spread");
			writer.Serialize(Color.FromArgb(10, 20, 30), "Color");
			writer.Serialize(true, "Visible");
			// A null is written under its own name and comes back as null.
			writer.Serialize(null, "Nothing");
			writer.EndWrite();
			string xml = writer.ContentAsXml;

			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			reader.BeginRead(xml);
			// Deserialize takes no name, so these four reads must follow the order of the
			// Serialize calls above.
			Leg back = (Leg)reader.Deserialize();
			Color color = (Color)reader.Deserialize();
			bool visible = (bool)reader.Deserialize();
			object nothing = reader.Deserialize();
			reader.EndRead();

			Assert.Equal("ES H5 <&>", back.Symbol);
			Assert.Equal(1234.25, back.Price);
			Assert.Equal(new int[] { 1, -2, 3 }, back.Sizes);
			Assert.Equal(Side.Sell, back.Side);
			Assert.Equal(0, back.Transient);
			Assert.Null(back.Parent);
			Assert.Equal("ES M5", back.Child.Symbol);
			Assert.Equal(-0.5, back.Child.Price);
			// The back reference to an enclosing object comes back as the same instance.
			Assert.Same(back, back.Child.Parent);
			// The ARGB values are compared rather than the Color values themselves.
			Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), color.ToArgb());
			Assert.True(visible);
			Assert.Null(nothing);
		}

		[Serializable]
		private class Order
		{
			public string Symbol;
			public Book Book;
		}

		/// <summary>
		/// The list attribute is on this class, while Book.Notes carries it on the field and is
		/// left null.
		/// </summary>
		[Serializable]
		[SerializeAsIList]
		private class Orders : CollectionBase
		{
			public void Add(Order order) { List.Add(order); }
		}

		[Serializable]
		private class Book
		{
			public Orders Orders = new Orders();
			[SerializeAsIList] public ArrayList Notes;
			public NamedValues Settings = new NamedValues("settings");
		}

		[Fact]
		public void CollectionFieldsComeBackWithTheirItemsBackReferencesAndNulls()
		{
			Book book = new Book();
			// The order refers back to the book that owns its list, making a cycle through a
			// collection.
			book.Orders.Add(new Order { Symbol = "IBM", Book = book });
			book.Settings.Add("Depth", 10);

			HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
			writer.BeginWrite();
			writer.Serialize(book, "Book");
			writer.EndWrite();

			HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
			reader.BeginRead(writer.ContentAsXml);
			Book back = (Book)reader.Deserialize();
			reader.EndRead();

			// A list whose only Add takes its item type, and an item that refers to its owner.
			Order order = Assert.IsType<Order>(Assert.Single(back.Orders));
			Assert.Equal("IBM", order.Symbol);
			Assert.Same(back, order.Book);
			Assert.Null(back.Notes);
			Assert.Equal(10, back.Settings["Depth"]);
		}

		[Fact]
		public void TheStreamParserStopsAtAZeroByteAndStaysThere()
		{
			// As Deserialize(Stream) reads its node: a parser over the stream, which ends at a zero byte.
			Parser parser = new Parser(new StreamParserBuffer(new MemoryStream(new byte[] { (byte)'a', (byte)'b', 0, (byte)'c' })));
			// Reading stops at the zero byte, so "ab" is the whole token, the stream reports its
			// end and the position stays at 2 with 'c' never read.
			Assert.Equal("ab", parser.GetNameToken());
			Assert.True(parser.IsEOS());
			Assert.Equal(2, parser.GetPos());
		}
	}
}
