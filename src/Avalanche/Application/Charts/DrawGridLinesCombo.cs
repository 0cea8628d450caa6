/*
 * Drop-down list that offers every DrawGridLinesOptions value, added in the constructor, and
 * allows picking only, not typed entry.
 */
using DalleZo.Avalanche.Charts;
using System.Windows.Forms;

namespace Avalanche.Application.Charts
{
    class DrawGridLinesCombo : ComboBox
    {
        public DrawGridLinesCombo()
        {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (DrawGridLinesOptions drawGridLinesOption in DrawGridLinesOptions.GetAll())
            {
                this.Items.Add(drawGridLinesOption);
            }            
        }
    }
}
