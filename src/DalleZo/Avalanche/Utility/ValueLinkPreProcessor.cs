/*
 * Expands placeholders of the form {CC,Root,val,Root,Root,...} inside a value-link string into
 * symbol names taken from combined futures chains, and reports when the expanded string becomes
 * available or fails. parse splits the input into constant segments and placeholder items. Each
 * placeholder item holds a shared CombinedFuturesChain from CombinedFuturesChainFactory and
 * resolves its symbol when that chain is ready. The preprocessor listens to all items and rebuilds
 * ProcessedString when the combined ready or error flag flips. Dispose releases the items, which
 * gives back the chain references held by placeholder items.
 */
using System;
using System.Collections;
using System.Text;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.Undo;


namespace DalleZo.Avalanche.Utility
{
	/// <summary>
	/// This is one segment of a string being preprocessed. ProcessedString is meant to be read
	/// while IsReady is true, and Changed is raised when ready or error state flips.
	/// </summary>
	public interface IValueLinkPPItem: IDisposable
	{
		string OriginalString { get;}
		string ProcessedString { get;}
		bool IsReady { get;}
		bool IsError { get;}
		event ValueLinkPPItemEventHandler Changed;
	}
	//------------------------------------------------------------

	public delegate void ValueLinkPPItemEventHandler(IValueLinkPPItem source);

	//------------------------------------------------------------

	public class ValueLinkPPItem_CC: IValueLinkPPItem
	{
		//-----------------------------------
		public event ValueLinkPPItemEventHandler Changed;
		//-----------------------------------

		private string myOriginalString;
		private string myProcessedString;
		/// <summary>
		/// valueRoot picks which root's symbol name is returned. The forward rate is 1-based, so 1
		/// selects the first sorted entry of the combined chain.
		/// </summary>
		private string myValueRoot;
		private int myValueFwdRate;
		private string[] myRoots;

		private CombinedFuturesChain myChain;

		private bool myIsReady;
		private bool myIsError;

		private bool myWasReady;
		private bool myWasError;

		public ValueLinkPPItem_CC(string originalString, string valueRoot, int valueFwdRate, string[] roots)
		{
			myOriginalString = originalString;
			myProcessedString = null;
			myValueRoot = valueRoot;
			myValueFwdRate = valueFwdRate;
			myRoots = roots;

			// This takes a reference on a shared chain, which Dispose gives back with
			// DecrementRefCount.
			myChain = CombinedFuturesChainFactory.Instance.GetChain(myRoots);
			myChain.Changed += OnChain_Changed;
			// The current state is read at once because a shared chain may already be ready and
			// will not raise Changed again for that.
			OnChain_Changed(null);
		}

		//------------------------------------------------------------

		public void Dispose()
		{
			if (myChain != null)
			{
				myChain.Changed -= OnChain_Changed;
				myChain.DecrementRefCount();
				myChain = null;
			}
		}

		//------------------------------------------------------------

		public string OriginalString { get { return myOriginalString; } }
		public string ProcessedString { get { return myProcessedString; } }
		public bool IsReady { get { return myIsReady; } }
		public bool IsError { get { return myIsError; } }

		//------------------------------------------------------------

		private void OnChain_Changed(CombinedFuturesChain source)
		{
			myIsReady = myChain.IsReady;
			myIsError = myChain.IsError;
			// The result is rebuilt on every chain notification, but Changed fires only when the
			// flags flip. A failure inside buildResult adjusts the flags before they are compared.
			buildResult();

			if ((myIsReady != myWasReady) || (myIsError != myWasError)) 
			{
				myWasReady = myIsReady;
				myWasError = myIsError;

				if (Changed != null)
					Changed(this);
			}
		}

		//------------------------------------------------------------

		private void buildResult()
		{
			try
			{
				if (myChain.IsReady)
				{
					// With a forward rate of 2 this reads the second sorted entry. A rate of 0 or
					// above Count throws and lands in the catch.
					myProcessedString = myChain.GetSymbolNameForRoot(myValueRoot, myValueFwdRate - 1);
				}
				else
				{
					myProcessedString = null;
				}
			}
			catch
			{
				// Any failure, such as an out-of-range forward rate, turns the item into an error
				// with no result.
				myIsError = true;
				myIsReady = false;
				myProcessedString = null;
			}
		}

		//------------------------------------------------------------
	}

	//************************************************************

	public class ValueLinkPPItem_Const: IValueLinkPPItem
	{
		//-----------------------------------
		public event ValueLinkPPItemEventHandler Changed;
		//-----------------------------------

		private string myOriginalString;

		public ValueLinkPPItem_Const(string originalString)
		{
			myOriginalString = originalString;
		}

		//------------------------------------------------------------

		public void Dispose()
		{
		}

		//------------------------------------------------------------

		public string OriginalString { get { return myOriginalString; } }
		/// <summary>
		/// Constant text passes through unchanged and is always ready and never in error.
		/// </summary>
		public string ProcessedString { get { return myOriginalString; } }
		public bool IsReady { get { return true; } }
		public bool IsError { get { return false; } }

		//------------------------------------------------------------

		private void fireChanged()
		{
			if (Changed != null)
				Changed(this);
		}

		//------------------------------------------------------------
	}


	//************************************************************

	public class ValueLinkPreProcessor: IDisposable
	{
		public delegate void Event(ValueLinkPreProcessor source);

		//-----------------------------------
		public event Event Changed;
		//-----------------------------------

		private string myOriginalString;
		private string myProcessedString;
		/// <summary>
		/// Items are kept in input order, and the processed string concatenates their
		/// ProcessedString values in that order.
		/// </summary>
		private IValueLinkPPItem[] myItems;

		private bool myIsReady;
		private bool myIsError;

		private bool myWasReady;
		private bool myWasError;

		public ValueLinkPreProcessor(string originalString)
		{
			myOriginalString = originalString;
			initItems();
			// Items are evaluated once up front. A null or empty input gives no items, so the
			// preprocessor is ready at once with an empty ProcessedString.
			OnItemChanged(null);
		}
		//------------------------------------------------------------

		public void Dispose()
		{
			deinitItems();

			// After disposal the flags report an error, but ProcessedString keeps its last value
			// and no Changed event is raised.
			myIsReady = false;
			myIsError = true;
		}

		//------------------------------------------------------------

		public string OriginalString { get { return myOriginalString; } }
		public string ProcessedString { get { return myProcessedString; } }
		public bool IsReady { get { return myIsReady; } }
		public bool IsError { get { return myIsError; } }

		//------------------------------------------------------------

		private string buildResult()
		{
			// Ready takes precedence over error, so items reporting both still yield the
			// concatenation. Otherwise "?" marks an error and "." a result still pending.
			if (myIsReady)
			{
				if (myItems.Length == 1)
				{
					return myItems[0].ProcessedString;
				}
				else
				{
					StringBuilder sb = new StringBuilder();
					foreach (IValueLinkPPItem item in myItems)
					{
						sb.Append(item.ProcessedString);
					}
					return sb.ToString();
				}
			}
			else if (myIsError)
				return "?";
			else
				return ".";
		}

		//------------------------------------------------------------

		private bool isReady()
		{
			foreach (IValueLinkPPItem item in myItems)
			{
				// An empty item array counts as ready and free of errors.
				if (! item.IsReady)
					return false;
			}
			return true;
		}

		//------------------------------------------------------------

		private bool isError()
		{
			foreach (IValueLinkPPItem item in myItems)
			{
				if (item.IsError)
					return true;
			}
			return false;
		}

		//------------------------------------------------------------

		private void initItems()
		{
			if (myItems == null)
			{
				myItems = parse(myOriginalString);
				foreach (IValueLinkPPItem item in myItems)
				{
					item.Changed += OnItemChanged;
				}
			}
		}

		//------------------------------------------------------------

		private void deinitItems()
		{
			if (myItems != null)
			{
				foreach (IValueLinkPPItem item in myItems)
				{
					item.Changed -= OnItemChanged;
					item.Dispose();
				}
				myItems = null;
			}
		}

		//------------------------------------------------------------

		private void OnItemChanged(IValueLinkPPItem source)
		{
			myIsReady = isReady();
			myIsError = isError();

			if ((myIsReady != myWasReady) || (myIsError != myWasError)) 
			{
				// ProcessedString is rebuilt only here, when the ready or error flag flips.
				myProcessedString = buildResult();

				if (Changed != null)
					Changed(this);

				myWasReady = myIsReady;
				myWasError = myIsError;
			}
		}

		//------------------------------------------------------------

		private static IValueLinkPPItem[] parse(string toParse)
		{
			ArrayList arr = new ArrayList();

			string toCheck = toParse;
			// For example, "x{CC,ES,2,ES,NQ}y" yields the constant "x", the braced part as one
			// item, and the constant "y".
			while (toCheck != null && toCheck.Length > 0 )
			{
				int ix = toCheck.IndexOf('{');
				if (ix < 0)
				{
					arr.Add(new ValueLinkPPItem_Const(toCheck));
					break;
				}
				else if (ix > 0) // a next one follows!
				{
					arr.Add(new ValueLinkPPItem_Const(toCheck.Substring(0, ix)));
					toCheck = toCheck.Substring(ix);
					continue;
				}
				else
				{
					// The first '}' closes the placeholder, so braces do not nest. Text from an
					// unclosed '{' to the end is kept as constant text.
					int ix2 = toCheck.IndexOf('}');
					if (ix2 < 0)
					{
						arr.Add(new ValueLinkPPItem_Const(toCheck));
						break;
					}

					string ppString = toCheck.Substring(0, ix2 + 1);
					IValueLinkPPItem ppItem = parsePPItem(ppString);

					if (ppItem != null)
					{
						arr.Add(ppItem);
					}
					else
					{
						// Braced text that is not a valid placeholder is kept as constant text,
						// unchanged.
						arr.Add(new ValueLinkPPItem_Const(ppString));
					}
					toCheck = toCheck.Substring(ix2+1);
				}
			}
			return (IValueLinkPPItem[])arr.ToArray(typeof(IValueLinkPPItem));
		}

		//------------------------------------------------------------

		private static IValueLinkPPItem parsePPItem(string pps)
		{
			// {CC,Root,val,Root,Root,...}
			Parser p = new Parser(pps);
			if (! p.SkipChar('{', false, false)) 
				return null;
			if (! p.SkipLiteral("CC", true, true)) 
				return null;
			if (! p.SkipChar(',', false, true)) 
				return null;
			string valueRoot = p.GetUpToDelimiter(',', true);
			if (valueRoot == null) 
				return null;
			string sInt = p.GetInt(true);
			if (sInt == null) 
				return null;
			// val becomes the item's 1-based forward rate.
			int rate = int.Parse(sInt);
			if (! p.SkipChar(',', false, true)) 
				return null;

			ArrayList chainRoots = new ArrayList();
			CharacterSet cs = new CharacterSet(",}");
			char delimFound;
			string item;
			do 
			{
				// Roots are read up to each ',' until the closing '}'. Following the format above,
				// {CC,ES,2,ES,NQ} gives value root ES, rate 2 and chain roots ES and NQ.
				item = p.GetUpToDelimiterFromSet(cs, true, out delimFound);
				if (item == null)
					return null;
				chainRoots.Add(item);
			} while (delimFound != '}');

			string[] roots = (string[])chainRoots.ToArray(typeof(string));

			return new ValueLinkPPItem_CC(pps, valueRoot, rate, roots);
		}

		//------------------------------------------------------------

		public static bool IsForPreProcessing(string s)
		{
			// This requires a '{' anywhere and a '}' not at index 0, so "}{" gives false. It does
			// not check that the braces pair up.
			return ((s != null) && (s.IndexOf('{') >= 0) && (s.IndexOf('}') > 0));
		}

		//------------------------------------------------------------
	}
}
