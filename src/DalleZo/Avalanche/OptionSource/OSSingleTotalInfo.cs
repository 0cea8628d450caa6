/*
 * Holds a fixed snapshot of one subtree row: its record id and whether it is selected and
 * expanded. The values come either from explicit arguments or from an OSSingleTotalRow.
 */
namespace DalleZo.Avalanche.OptionSource
{
    /// <summary>
    /// Информация о поддереве ОСР: его ИД, выбран ли, развернут ли.
    /// </summary>
    public class OSSingleTotalInfo
    {
        public readonly long RecordId;
        public readonly bool IsSelected;
        public readonly bool IsExpanded;

        public OSSingleTotalInfo(long recordId, bool isSelected, bool isExpanded)
        {
            RecordId = recordId;
            IsSelected = isSelected;
            IsExpanded = isExpanded;
        }

        public OSSingleTotalInfo(OSSingleTotalRow stRow)
        {
            // A null row gives id 0 with both flags false instead of throwing.
            if (stRow != null)
            {
                RecordId = stRow.TotalRecordId;
                IsSelected = stRow.IsSelected;
                IsExpanded = stRow.IsExpanded;
            }
            else
            {
                RecordId = 0;
                IsSelected = false;
                IsExpanded = false;
            }
        }
    }
}
