/*
 * A control that paints one assigned image at its top-left corner and repaints whenever the image
 * is replaced; the setter, disposal and painting all pass caught exceptions to ExceptionHelp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk {

  /// <summary>
  /// Control that paints an image.
  /// </summary>
  internal class TafPanel : Control {

    /// <summary>
    /// While null, OnPaint draws only what the base control paints.
    /// </summary>
    private Image _img = null;

    #region Properties

    /// <summary>
    /// Gets/sets a bitmap to display.
    /// </summary>
    public Image Image {
      get {
        return this._img;
      }
      set {
        try {
          this._img = value;
          // Invalidating queues a repaint, so the new image (or its absence after assigning null)
          // shows on the next OnPaint.
          this.Invalidate();
        }
        catch(Exception e) {
          ExceptionHelp.GenerateException(this, "Set Image", e);
        }
      }
    }

    #endregion Properties



    #region Constructor

    public TafPanel()
    {
			this.Name = "TafPanel";
    }

    #endregion Constructor

    #region Public methods

    protected override void Dispose(bool disposing) {
      try {
        if(disposing) {
          // Disposing a child removes it from Controls, so index 0 moves to the next child until
          // the collection is empty.
          while(this.Controls.Count > 0) {
            this.Controls[0].Dispose();
          }
        }
        base.Dispose(disposing);
      }
      catch(Exception e) {
        ExceptionHelp.HandleException(this, "Dispose", e);
      }
    }

    #endregion Public methods

    #region Protected methods

    protected override void OnPaint(PaintEventArgs e)
    {
      try {
        base.OnPaint(e);
        if(this._img != null) {
          // The image is drawn from the origin without scaling to the control's size.
          e.Graphics.DrawImage(this._img, 0, 0);
        }
      }
      catch(Exception lException) {
        ExceptionHelp.HandleException(this, "OnPaint", lException);
      }
    }

    public override string ToString() {
      return this.Name;
    }

    #endregion Protected methods
  }
}
