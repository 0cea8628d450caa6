/*
 * Shows a chain as debug text. The constructor picks a chain kind from the query and subscribes to
 * its status and contents events, raising both TitleChanged and TextChanged for either one; Text
 * renders the current state on each read.
 */
using System;
using System.Globalization;
using System.Text;
using DalleZo.Avalanche;
using DalleZo.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite {
	// Debug item

	public class ESignalDebugChain : IDebugTextItem
	{
		public virtual event DebugTextItemDelegate TitleChanged;
		public virtual event DebugTextItemDelegate TextChanged;

		private IESignalChainInternal myChain;
		private string myOriginalRoot;


		public ESignalDebugChain(string query)
		{
			myOriginalRoot = query;

            // Query forms: "$spx" becomes "$SPX" and asks for stock options with the query as both
            // root and underlying filter. "es", with no space, asks for futures. "ES C" or "ES P"
            // drops its last two characters and asks for all futures options of "ES". Any other
            // query with a space asks for futures options of its root, filtered to that
            // underlying.
            string trimmed = query.Trim().ToUpper(CultureInfo.InvariantCulture);
            // Stock options chain
            if (trimmed.StartsWith("$"))
            {
                myChain = ESignalChainCache.Instance.GetStockOptionChainFor(trimmed, trimmed);
            }
            // Futures
            else if (trimmed.IndexOf(" ") == -1)
            {
                myChain = ESignalChainCache.Instance.GetFuturesChainFor(trimmed);
            }
            // Futures options
            else
            {
                if (trimmed.EndsWith(" C") || trimmed.EndsWith(" P"))
                {
                    string withoutCP = trimmed.Substring(0, trimmed.Length - 2);
                    myChain = ESignalChainCache.Instance.GetFuturesOptionChainFor(withoutCP, null, null);
                }
                else
                {
                    string root = ESSSymbolSegmenter.ExtractRoot(trimmed);
                    myChain = ESignalChainCache.Instance.GetFuturesOptionChainFor(root, trimmed, null);
                }
            }

			myChain.ChainStatusChanged += new EventHandler(OnInnerChainChanged);
			myChain.ChainContentsChanged += new EventHandler(OnInnerChainChanged);
		}

		/// <summary>
		/// Unsubscribes before disposing the chain; a second call does nothing.
		/// </summary>
		public virtual void Dispose()
		{
			if (myChain != null)
			{
				myChain.ChainStatusChanged -= new EventHandler(OnInnerChainChanged);
				myChain.ChainContentsChanged -= new EventHandler(OnInnerChainChanged);
				myChain.Dispose();
				myChain = null;
			}
		}

		public virtual string Title
		{
			get
			{
				return "Chain for "+myOriginalRoot;
			}
		}

		/// <summary>
		/// Null after Dispose. Otherwise the text is an error line, a downloading note, or a
		/// caption line followed by one line per item, each line ending in CRLF.
		/// </summary>
		public virtual string Text
		{
			get
			{
				if (myChain == null)
					return null;

				StringBuilder sb = new StringBuilder();
				if (myChain.IsError)
				{
					sb.Append("Error: ");
					sb.Append(myChain.ErrorMessage);
				}
				else if (! myChain.IsReady)
				{
					sb.Append("Downloading...");
				}
				else
				{
					sb.Append(ESignalChainItemInternal.GetFormattedCaption());
					sb.Append("\r\n");
					for(int i = 0; i < myChain.Count; i++)
					{
						ESignalChainItemInternal item = myChain.GetItemAt(i);
						sb.Append(item.GetFormattedRec());
						sb.Append("\r\n");
					}
				}

				return sb.ToString();
			}
		}

		protected void OnInnerChainChanged(object src, EventArgs ea)
		{
			if (TitleChanged != null)
				TitleChanged(this);
			if (TextChanged != null)
				TextChanged(this);
		}
	}

}
