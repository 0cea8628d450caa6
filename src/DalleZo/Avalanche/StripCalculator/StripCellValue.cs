/*
 * An immutable set of values for one strip calculator cell: its text, status and status text,
 * flash state and direction, alignment, whether it has a status hint, and its net change. All
 * fields are readonly and are set once in a constructor.
 */
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.StripCalculator
{
	class StripCellValue
	{
		/// <summary>
		/// Used only for Empty: blank text, Ok status, no flash, left alignment, no hint and a NaN
		/// net change.
		/// </summary>
		private StripCellValue(string cellText)
		{
			this.CellText = cellText;
			this.Status = EStripCalcStatus.Ok;
			this.StatusText = "Ok";
			this.IsFlashing = false;
			this.FlashingDirection = 0;
			this.HorizontalAlignment = EHorAlign.EHALeft;
			this.HasStatusHint = false;
            this.NetChange = double.NaN;
		}

		public StripCellValue(string cellText, EStripCalcStatus status, string statusText, bool isFlashing, int flashingDirection, EHorAlign horAlign, bool hasStatusHint, double netChange)
		{
			this.CellText = cellText;
			this.Status = status;
			this.StatusText = statusText;
			this.IsFlashing = isFlashing;
			this.FlashingDirection = flashingDirection;
			this.HorizontalAlignment = horAlign;
			this.HasStatusHint = hasStatusHint;
            this.NetChange = netChange;
		}

		public readonly string CellText;
		public readonly EStripCalcStatus Status;
		public readonly string StatusText;
		public readonly bool IsFlashing;
		public readonly int FlashingDirection;
		public readonly EHorAlign HorizontalAlignment;
		public readonly bool HasStatusHint;
        public readonly double NetChange;

		/// <summary>
		/// A single shared instance for cells with nothing to show. Its fields are readonly, so one
		/// cell's use cannot alter it for the others.
		/// </summary>
		public static StripCellValue Empty = new StripCellValue(string.Empty);
	}
}
