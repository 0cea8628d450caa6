using System.Drawing;
using System.Windows.Forms;
using System;

/// <summary>
/// This control just displays some text that isn't expected to be edited by a user or WYSIWYG UI editor.
/// </summary>
public sealed class ErrorControl : UserControl
{
    #region Constructors

    /// <summary>
    /// Typical constructor.
    /// </summary>
    /// <param name="userFriendlyText">
    /// Text that will be displayed in the center of the control in big fonts.
    /// </param>
    public ErrorControl(string userFriendlyText)
    {
        // Set to true only after every step below succeeds. If any step throws, the finally block
        // disposes the half-built control before the exception leaves the constructor.
        bool disposeIfException = false;
        try
        {
            _errorReportingLabel = new Label();
            SuspendLayout();
            //
            // _errorReportingLabel
            //
            _errorReportingLabel.Anchor = AnchorStyles.Top;
            _errorReportingLabel.Font = new Font("Arial", 16);
            _errorReportingLabel.Location = new Point(0, LABEL_OFFSET);
            // The height is the label's preferred height in the 16-point font. The width is fixed
            // at LABEL_WIDTH.
            _errorReportingLabel.Size = new Size(LABEL_WIDTH, _errorReportingLabel.PreferredHeight);
            _errorReportingLabel.TabIndex = 3;
            _errorReportingLabel.Text = userFriendlyText;
            _errorReportingLabel.TextAlign = ContentAlignment.TopLeft;
            _errorReportingLabel.Parent = this;
            // Text that does not fit is cut off with an ellipsis rather than wrapped past the
            // label.
            _errorReportingLabel.AutoEllipsis = true;
            _errorReportingLabel.BackColor = Color.Transparent;
            _errorReportingLabel.ForeColor = SystemColors.InfoText;
            _errorReportingLabel.Name = "_errorReportingLabel";
            //
            // ErrorControl
            //
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(_errorReportingLabel);
            // Keeps room for the top offset plus at least one line of text. For example, a
            // preferred height of 26 gives a minimum of 480 x 126.
            MinimumSize = new Size(LABEL_WIDTH, _errorReportingLabel.PreferredHeight + LABEL_OFFSET);
            Name = "ErrorControl";
            // Layout is not forced here. It runs once the control is placed on a parent.
            ResumeLayout(false);
            disposeIfException = true;
        }
        finally
        {
            if (!disposeIfException)
            {
                base.Dispose(true);
            }
        }
    }

    #endregion

    #region Overriden System.Windows.Forms.UserControl's Methods

    /// <summary>
    /// Handles the Resize event.
    /// </summary>
    protected sealed override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // The label fills the area below the offset but never gets shorter than its preferred
        // height. For example, a control height of 300 gives 200, and a height of 110 keeps the
        // preferred height.
        _errorReportingLabel.Height = Math.Max(Height - LABEL_OFFSET, _errorReportingLabel.PreferredHeight);
    }

    #endregion

    #region Fields

    /// <summary>
    /// Just an offset that is used to place <code>_errorReportingLabel</code> between top edge and the actual top of the label.
    /// </summary>
    private static int LABEL_OFFSET = 100;
    /// <summary>
    /// The preferred width and the minimum width for the control.
    /// </summary>
    private static int LABEL_WIDTH = 480;
    /// <summary>
    /// Control that will be placed inside the panel.
    /// </summary>
    private Label _errorReportingLabel;

    #endregion
}
