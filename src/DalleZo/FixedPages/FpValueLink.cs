/*
 * Shows one linked value as text, optionally padded or cut to a fixed width. Construction resolves
 * the link string through ValueLinkSource for the given kit, subscribes to the link's status,
 * value, format and value-info events and to global time-display and format-definition changes,
 * and computes the first text. Each of those handlers recomputes the text and assigns it to Value.
 * Disposing detaches the same handlers and disposes the link.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche;

namespace DalleZo.FixedPages
{
	public class FpValueLink : FpValueLinkBase
	{
		private string			myLenAlign;
		private IValueLink		myValueLink = null;
		/// <summary>
		/// Target width in characters, or -1 when lenAlign is empty and the text is used as is.
		/// </summary>
		private int				myLength;
		private EHorAlign		myHorAlign;

		public
				FpValueLink
						(Kit		kitToUse,
						 string		id,
						 string		linkString,
						 string		lenAlign):
							base(id, linkString)
		{
			myLenAlign = lenAlign;
			Init(kitToUse);
		}

		/// <summary>
		/// Builds the link string as "fld:" + sym + "." + fld, e.g. sym "A" and fld "B" give
		/// "fld:A.B".
		/// </summary>
		public
				FpValueLink
						(Kit		kitToUse,
						 string		id,
						 string		sym,
						 string		fld,
						 string		lenAlign):
							base(id, string.Format("fld:{0}.{1}", sym, fld))
		{
			myLenAlign = lenAlign;
			Init(kitToUse);
		}

		private void
				Init(Kit kitToUse)
		{
			myValueLink = ValueLinkSource.GetLink(LinkString, kitToUse);
			myValueLink.StatusChangedEvent += myValueLink_StatusChangedEvent;
			myValueLink.ValueChangedEvent += myValueLink_ValueChangedEvent;
			if (myValueLink is IFormatDefSource)
			{
				(myValueLink as IFormatDefSource).FormatDefChangedEvent += myValueLink_FormatDefChangedEvent;
			}
			if (myValueLink is IValueInfo)
			{
				(myValueLink as IValueInfo).ValueInfoChangedEvent += myValueLink_ValueInfoChangedEvent;
			}
			TimeDisplay.TimeDisplayChanged += TimeDisplay_TimeDisplayChanged;
			FormatDefinition.Changed += FormatDefinition_Changed;
			// Must run before SetValue, which reads myLength and myHorAlign to shape the first
			// text.
			ParseLenAlign(myLenAlign, out myLength, out myHorAlign);
			SetValue();
		}

		private void
				Deinit()
		{
			// The link is cleared at the end, so this check makes a second call do nothing.
			if (myValueLink != null)
			{
				myValueLink.StatusChangedEvent -= myValueLink_StatusChangedEvent;
				myValueLink.ValueChangedEvent -= myValueLink_ValueChangedEvent;
				if (myValueLink is IFormatDefSource)
				{
					(myValueLink as IFormatDefSource).FormatDefChangedEvent -= myValueLink_FormatDefChangedEvent;
				}
				if (myValueLink is IValueInfo)
				{
					(myValueLink as IValueInfo).ValueInfoChangedEvent -= myValueLink_ValueInfoChangedEvent;
				}
				TimeDisplay.TimeDisplayChanged -= TimeDisplay_TimeDisplayChanged;
				FormatDefinition.Changed -= FormatDefinition_Changed;
				myValueLink.Dispose();
				myValueLink = null;
			}
		}

		protected override void 
				OnDisposing()
		{
			Deinit();
			base.OnDisposing();
		}

		private void
				myValueLink_StatusChangedEvent
						(Avalanche.StatusSource source)
		{
			SetValue();
		}

		private void
				myValueLink_ValueChangedEvent
						(IValueLink link)
		{
			SetValue();
		}

		private void
				myValueLink_FormatDefChangedEvent
						(IFormatDefSource				source)
		{
			SetValue();
		}

		private void
				myValueLink_ValueInfoChangedEvent
						(IValueInfo				info)
		{
			SetValue();
		}

		private void
				TimeDisplay_TimeDisplayChanged()
		{
			SetValue();
		}

		private void
				FormatDefinition_Changed()
		{
			SetValue();
		}

		private void
				SetValue()
		{
			string val = getAlignedValueString();
			Value = val;
		}

		#region Value getters

		private bool
				IsReady
		{
			get { return myValueLink.StatusCode == StatusCode.Ok; }
		}

		private bool
				IsDownloading
		{
			get { return myValueLink.StatusCode == StatusCode.Downloading; }
		}

		private bool
				IsError
		{
			get { return myValueLink.StatusCode == StatusCode.Error; }
		}

		private IValueLink
				InnerValueLink
		{
			get
			{
				// Unwraps a ValueLinkPPProxy so the type checks below see the link it wraps;
				// status and the fallback Value still come from the outer link.
				if (myValueLink is ValueLinkPPProxy)
				{
					return (myValueLink as ValueLinkPPProxy).Inner;
				}
				else
				{
					return myValueLink;
				}
			}
		}

		private string
				getValueString()
		{
			// Placeholders fill the fixed width when one is set, e.g. width 4 while downloading
			// gives "....", and are a single character otherwise.
			if (IsDownloading)
			{
				if (myLength != -1)
				{
					return new string('.', myLength);
				}
				else
				{
					return ".";
				}
			}
			else if (IsError)
			{
				if (myLength != -1)
				{
					return new string('?', myLength);
				}
				else
				{
					return "?";
				}
			}
			else if (InnerValueLink is RecordFieldLink)
			{
				RecordFieldLink recordFieldLink;

				recordFieldLink = InnerValueLink as RecordFieldLink;
				return recordFieldLink.FormattedValue;
			}
			else if (InnerValueLink is RecordExpressionValueLink)
			{
				RecordExpressionValueLink recordExpressionValueLink;

				recordExpressionValueLink = InnerValueLink as RecordExpressionValueLink;
				return recordExpressionValueLink.FormattedValue;
			}
			else if (InnerValueLink is RecordExpressionTimeValueLink)
			{
				RecordExpressionTimeValueLink recordExpressionTimeValueLink;

				recordExpressionTimeValueLink = InnerValueLink as RecordExpressionTimeValueLink;
				return recordExpressionTimeValueLink.FormattedValue;
			}
			else
			{
				// Other links fall back to the raw value's ToString, with null shown as an empty
				// string.
				object val = myValueLink.Value;

				if (val == null)
				{
					return "";
				}
				else
				{
					return val.ToString();
				}
			}
		}

		private static void
				ParseLenAlign
						(string				lenAlign,
						 out int			length,
						 out EHorAlign		alignment)
		{
			// A null or empty spec means no fixed width, left aligned.
			if (lenAlign == null || lenAlign.Length == 0)
			{
				length = -1;
				alignment = EHorAlign.Left;
				return;
			}

			// The last character, upper-cased, picks the alignment: "8" gives width 8 left, "10R"
			// width 10 right, "6m" width 6 centered. Any other letter throws, as does a
			// non-numeric width.
			char last = char.ToUpper(lenAlign[lenAlign.Length - 1]);
			if (char.IsDigit(last))
			{
				length = int.Parse(lenAlign);
				alignment = EHorAlign.Left;
				return;
			}

			length = int.Parse(lenAlign.Substring(0, lenAlign.Length - 1));
			if (last == 'L')
			{
				alignment = EHorAlign.Left;
			}
			else if (last == 'R')
			{
				alignment = EHorAlign.Right;
			}
			else if (last == 'M')
			{
				alignment = EHorAlign.Mid;
			}
			else
			{
				throw new ApplicationException("Unknown alignment character " + last);
			}
		}

		private string
				getAlignedValueString()
		{
			string val = getValueString();
			if (myLength == -1)
			{
				return val;
			}
			switch (myHorAlign)
			{
			case EHorAlign.Left:
				val = val.PadRight(myLength, ' ');
				break;
			case EHorAlign.Right:
				val = val.PadLeft(myLength, ' ');
				break;
			case EHorAlign.Mid:
				{
					// Centers by putting half the spare space in front and the rest behind; e.g.
					// width 7 and "abc" give "  abc  ", while a single spare space goes after the
					// text.
					int spaces = myLength - val.Length;
					if (spaces > 1)
					{
						val = new string(' ', spaces / 2) + val;
					}
					val = val.PadRight(myLength, ' ');
				}
				break;
			}
			// Cuts text longer than the width, keeping its start whatever the alignment; e.g.
			// width 3 and "12345" give "123".
			return val.Substring(0, myLength);
		}

		#endregion
	}
}
