/*
 * Declares how chart components are hosted in windows. KindOfName lists the forms in which a name
 * can be asked for. ComponentHost is the contract a host gives its component for invalidation,
 * layout, focus and tab order, child hosts, drawing surfaces and coordinate mapping.
 * FocusableAndSelectable lets a component say whether it needs focus or selection rectangles, and
 * raise a change event that carries the component.
 */
using DalleZo.Avalanche;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// The aliases at the end share values with earlier members, so Full equals LongAsEntered and
    /// Short equals ShortAsDisplayed. A switch cannot list an alias and its target as separate
    /// cases.
    /// </summary>
    public enum KindOfName { ShortAsEntered, LongAsEntered, ShortAsDisplayed, Common, Individual, LongAsDisplayed,
        // The forms the data sources of the expressions, studies and forward curves ask for.
        Abbreviated, Chart, ChartLong, ChartShort, Cooked, DIRECT, Ergonomic, FieldHeader, FieldLong, FieldShort, Letter, PriceScale, Raw, SL, Share, ShortName, SingleLineAbsolute, SingleLineRelative, Technical, Unabbreviated, Unit,
        // Other names of the kinds above.
        Full = LongAsEntered, LegendLabel = ShortAsDisplayed, CommonName = Common, LongName = LongAsDisplayed, Short = ShortAsDisplayed };
    /// <summary>
    /// Because it extends IWin32Window, a host exposes a window handle and can be passed wherever
    /// Windows Forms expects an owner window.
    /// </summary>
    public interface ComponentHost : IDisposable, System.Windows.Forms.IWin32Window {
        /// <summary>
        /// One overload invalidates the whole contents, with or without child hosts; the other
        /// invalidates only the given rectangle.
        /// </summary>
        void InvalidateContents(bool withChildren);
        void InvalidateContents(Rectangle rect);
        void InvalidateLayout();
        void Update();
        void AddChild(ComponentHost host);
        void RemoveChild(ComponentHost host);
        bool TabStop {
            get;
            set;
        }
        int TabIndex {
            get;
            set;
        }
        bool Focused {
            get;
        }
        bool Focus();
        bool Selectable {
            get;
            set;
        }
        ComponentHost GetParent();
        void SelectNextControl();
        void SelectPreviousControl();
        void PerformLayout();
        HostedComponent HostedComponent { get; set; }
        RenderingContext RenderingContext { get; }
        Cursor Cursor { get; set; }
        Graphics CreateGraphics();
        bool Visible { get; set; }
        Point PointToClient(Point p);
        bool IsPartOfActiveForm();
        /// <summary>
        /// The form the host is shown in, or null.
        /// </summary>
        Form FindForm();
        string ToolTipText { get; set; }
    }
    public interface FocusableAndSelectable {
        bool NeedsFocusRectangle { get; }
        bool NeedsSelectionRectangle { get; }
        event FocusableAndSelectableChanged FocusableAndSelectableChanged;
    }
    public delegate void FocusableAndSelectableChanged(HostedComponent component);
}
