using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls
{
    /// <summary>
    /// Provides TaskButton control for TPA.
    /// </summary>
    internal class TaskBarButton : System.Windows.Forms.Control
    {
        #region Data members
        /// <summary>
        /// Holds normal button image
        /// </summary>
        protected System.Drawing.Image _image = null;
        /// <summary>
        /// Holds selected button image
        /// </summary>
        protected System.Drawing.Image _imageSel = null;
        /// <summary>
        /// Holds cross button image
        /// </summary>
        protected System.Drawing.Image _imageX = null;
        /// <summary>
        /// Holds whether the button was selected
        /// </summary>
        protected bool _selected;
        /// <summary>
        /// Holds whether the button was pressed
        /// </summary>
        protected bool _pressed;
        /// <summary>
        /// Holds certain resource managers
        /// </summary>
        protected System.Resources.ResourceManager _tpsRM = null;
        /// <summary>
        /// Holds font of the text displayed on the button
        /// </summary>
        protected System.Drawing.Font _font = null;
        /// <summary>
        /// Holds text displayed on the button
        /// </summary>
        protected string _displayText;
        /// <summary>
        /// Holds height of the text displayed on the button
        /// </summary>
        protected float _textHeight;
        /// <summary>
        /// Holds icon image
        /// </summary>
        protected System.Drawing.Image _iconImage;
        /// <summary> 
        /// Holds Pen structure
        /// </summary>
        protected System.Drawing.Pen _pen;
        /// <summary>
        /// Describes how to color the background images
        /// of buttons.
        /// </summary>
        protected System.Drawing.Imaging.ImageAttributes _imageAttributes;
        /// <summary>
        /// Holds the SolidBrush structure
        /// </summary>
        protected System.Drawing.SolidBrush _solidBrush;
        /// <summary>
        /// Holds whether the button has been disposed
        /// </summary>
        private bool _isDisposed;
        #endregion // Data members

        #region Event handlers

        /// <summary>
        /// Event handler is invoked when the button is pressed
        /// </summary>
        public event System.EventHandler TaskBarButtonPressed;

        #endregion // Events

        #region Get/Set properties
        /// <summary>
        /// Overrides Text property.
        /// Gets the text for the task button.
        /// </summary>
        public override string Text
        {
            get 
            {
                string res = null;
                try
                {
                    res = base.Text;
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Get Text", ex);
                }
                return res; 
            }

            set 
            {
                try
                {
                    // _displayText is cleared only when the text really changed, so the measured
                    // layout stays cached; the next paint re-runs SetDisplayText for the new text.
                    string tmpText = base.Text;

                    base.Text = value;

                    if (tmpText != base.Text)
                    {
                        _displayText = null;
                        Invalidate();
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Set Text", ex);
                }
            }
        }

        /// <summary>
        /// Getter/ setter for the task button icon.
        /// </summary>
        public System.Drawing.Image TaskBarIcon
        {
            get { return _iconImage; }
            set 
            {
                try
                {
                    _iconImage = value;
                    Invalidate();
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Set TaskBarIcon", ex);
                }
            }
        }


        /// <summary>
        /// Getter/setter for whether the button is select.
        /// </summary>
        /// <returns>True if the button is selected, otherwise
        /// false.</returns>
        public bool Selected
        {
            get { return _selected; }
            set 
            {
                try
                {
                    _selected = value;
                    // _selected is always stored, but Pressed is synced and a repaint requested
                    // only when the two differ. E.g. after a mouse down Pressed is true while
                    // Selected is still false; setting Selected = false then clears Pressed and
                    // repaints.
                    if (Pressed != _selected)
                    {
                        Pressed = value;
                        Invalidate();
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Set Selected", ex);
                }
            }
        }


        /// <summary>
        /// Getter/setter for whether the application is active.
        /// </summary>
        /// <returns>True if the application is active, otherwise
        /// false.</returns>
        public bool Active
        {
            get { return _active; }
            set 
            {
                // Repaints only on a real change. OnPaint uses this flag to show the X image for a
                // pressed inactive button.
                if (_active != value)
                {
                    _active = value;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Getter/setter for the Pressed property.
        /// </summary>
        protected bool Pressed
        {
            get { return _pressed; }
            // Plain store with no repaint; callers invalidate or refresh themselves.
            set { _pressed = value; }
        }
        #endregion // Get/Set properties

        /// <summary>
        /// Contains active application flag
        /// </summary>
        protected bool _active = true;
        /// <summary>
        /// Contains number of rows of the displayed text
        /// </summary>
        protected int _textRows = 1;


        /// <summary>
        /// Constructor. Sets initial properties and loads images for the button.
        /// </summary>
        public TaskBarButton(System.Resources.ResourceManager resourceMgr, System.Drawing.Font font)
        {
            try
            {
                InitializeComponent();
                _tpsRM = resourceMgr;
                _font = font;
                _image = (System.Drawing.Image)_tpsRM.GetObject("TpsTaskBarButton.gif");
                _imageSel = (System.Drawing.Image)_tpsRM.GetObject ("TpsTaskBarButtonSel.gif");
                _imageX = (System.Drawing.Image)_tpsRM.GetObject ("TpsTaskBarButtonX.gif");
                _pen = new System.Drawing.Pen (System.Drawing.Color.Black);
                _solidBrush = new System.Drawing.SolidBrush (System.Drawing.Color.Black);
                _imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                // Magenta pixels are drawn transparent in both the button images and the icon.
                _imageAttributes.SetColorKey(System.Drawing.Color.Magenta, System.Drawing.Color.Magenta);

                this.Name = "TafTaskBarButton";
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TafTaskBarButton", ex);
            }
        }

        /// <summary>
        /// The finalizer path calls Dispose(false), which leaves _pen and _solidBrush alone, since
        /// other managed objects may already be finalized.
        /// </summary>
        ~TaskBarButton()
        {
            try
            {
                Dispose(false);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "~TafTaskBarButton", ex);
            }

        }

        /// <summary>
        /// This sets the initial display properties for the button.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                this.Size = new System.Drawing.Size(90, 41);
                this.BackColor = System.Drawing.Color.White;
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
            }
         }

        /// <summary>
        /// Raises TaskBarButtonPressed event.
        /// </summary>
        /// <param name="e">EventArgs containing the data related to this event.</param>
        protected void OnTaskBarButtonPressed(System.EventArgs e)
        {
            try
            {
                // With no subscribers the event field is null, so it is checked before raising.
                if (TaskBarButtonPressed != null)
                {
                    TaskBarButtonPressed(this, e);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnTaskBarButtonPressed", ex);
            }
        }

        /// <summary>
        /// Overrides Control Dispose function
        /// </summary>
        /// <param name="disposing" > Releasing of object resources, true if succesful disposing, otherwise false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // _isDisposed makes repeated Dispose calls no-ops, so the pen and brush are
                // released once. SuppressFinalize is called only on the explicit path.
                if (!_isDisposed)
                {
                    if (disposing)
                    {
                        GC.SuppressFinalize(this);
                        _pen.Dispose();
                        _solidBrush.Dispose();
                    }
                    base.Dispose(disposing);
                    _isDisposed = true;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }
        
        #region Size button text 

        /// <summary>
        /// Sets text displayed on the button
        /// </summary>
        /// <param name="e">PaintEventArgs that caused the event</param>
        /// <param name="rect">Holds button rectangle</param>
        protected void SetDisplayText(PaintEventArgs e, Rectangle rect)
        {
            try
            {
                // The wrapped or shortened text is cached in _displayText and computed once per
                // text; the Text setter clears it.
                if (_displayText == null)
                {
                    SizeF size = e.Graphics.MeasureString(Text,_font);
                    _textHeight = size.Height;
                    _displayText = Text;
                    _textRows = 1;

                    // Text too wide for one row is split at spaces into the first word and the
                    // tail from the last space, and middle words are dropped. E.g. "Robot Program
                    // Editor" gives "Robot" and " Editor". _textRows = 2 relies on DrawString
                    // wrapping the joined result inside rect.
                    if(size.Width >= rect.Width)
                    {
                        int first = Text.IndexOf (' ');

                        if(first != -1)
                        {
                            _textRows = 2;
                            string firstRow = Text.Substring(0,first);
                            string secondRow = string.Empty;
                            int last = Text.LastIndexOf (' ');

                            if ((last != -1) && (last > first))
                            {
                                secondRow = Text.Substring (last);
                            }
                            else
                            {
                                secondRow = Text.Substring (first);
                            }
                                
                            size = e.Graphics.MeasureString (firstRow, _font);
                                        
                            // Each row gets an ellipsis only if it doesn't fit within one pixel
                            // less than rect's width.
                            if (size.Width >= rect.Width - 1)
                            {
                                firstRow = cutString (e.Graphics, firstRow, rect.Width);
                            }

                            size = e.Graphics.MeasureString (secondRow, _font);

                            if (size.Width >= rect.Width - 1)
                            {
                                secondRow = cutString (e.Graphics, secondRow, rect.Width);
                            }
                            _displayText = string.Format("{0} {1}",firstRow, secondRow);
                        }
                        else
                        {
                            // A single word wider than rect can't be wrapped, so it is shortened
                            // to one row with an ellipsis.
                            _displayText = cutString(e.Graphics, Text, rect.Width);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetDisplayText", ex);
            }
        }

        /// <summary>
        /// Cut displayed text if it's too width to be fit into button rectangle
        /// </summary>
        /// <param name="g">Graphics object</param>
        /// <param name="text">Displayed text</param>
        /// <param name="width">Rectangle width</param>
        /// <returns>Cutted text</returns>
        protected string cutString(Graphics g, string text, int width)
        {
            // res stays string.Empty if any step throws.
            string res = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder (text);
                // last indexes the character just before the ellipsis. E.g. "Operator" becomes
                // "Opera...", then characters are removed in front of "..." ("Oper...", "Ope...")
                // until the measured width is below width. Text shorter than three characters
                // makes Remove throw.
                int last = sb.Length - 4;

                sb.Remove (sb.Length - 3, 3);
                sb.Append("...");

                while (g.MeasureString (sb.ToString(), _font).Width >= width)
                {
                    sb.Remove (last--, 1);
                }
                res = sb.ToString();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "cutString", ex);
            }
            return res;
        }

        /// <summary>
        /// Draws displayed text to the button.
        /// </summary>
        /// <param name="e">PaintEventArgs that caused the event</param>
        /// <param name="offset">Adjustment to text offset</param>
        protected void DrawText(PaintEventArgs e, int offset)
        {
            try
            {
                // The text box starts 25 px from the left, past the icon (x 5, at most 16 wide),
                // and is 28 px narrower than the control: 62 px for the default width of 90.
                Rectangle rect = new Rectangle(0, 0, Width - 28, Height);
                rect.Offset(25 + offset, 0);
                SetDisplayText(e, rect);
                // Centres the text block vertically. E.g. Height 41 with one row of 13 px: (41 -
                // 13) / 2 = 14.
                rect.Y = (int)(rect.Height - _textHeight * _textRows) / 2;
                rect.Y += offset;
                e.Graphics.DrawString(_displayText, _font, _solidBrush, rect);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DrawText", ex);
            }
        }
        #endregion // Size button text 
        
        #region Message handlers

        /// <summary>
        /// Sends appropriate events when the control needs to be repainted.
        /// </summary>
        /// <param name="e">The info for the graphical event.</param>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                int buttonOffset = 0;
                System.Drawing.Image buttonImage = null;

                // Pressed and active shows _imageSel and shifts the icon and text one pixel for a
                // pushed-in look. Pressed but inactive shows _imageX with no shift. Otherwise
                // _image is shown.
                if (Pressed)
                {
                    if (Active)
                    {
                        buttonImage = _imageSel;
                        buttonOffset = 1;
                    }
                    else
                    {
                        buttonImage = _imageX;
                    }
                }
                else
                {
                    buttonImage = _image;
                }

                if (buttonImage != null)
                {
                    // The button image is drawn at its own pixel size from the top-left corner,
                    // not stretched to the control.
                    Rectangle buttonRect = new Rectangle(ClientRectangle.X, ClientRectangle.Y, buttonImage.Width, buttonImage.Height);
                    e.Graphics.DrawImage(buttonImage,
                        buttonRect,  // Location and size to draw image.
                        0,  // X of image to start image
                        0,  // Y of image to start image
                        buttonImage.Width,  // Width of image to draw on Graphics object
                        buttonImage.Height,  // Height of image to draw on Graphics object
                        System.Drawing.GraphicsUnit.Pixel,  // Draw with Pixel units on Graphics object
                        _imageAttributes); // Specifies magenta as a transparant color
                }

                if (_iconImage != null)
                {
                    Rectangle iconRect = new Rectangle(0, 0, _iconImage.Width, _iconImage.Height);
                    // The icon sits 5 px from the left, is scaled into at most 16 x 16, and is
                    // then centred vertically. E.g. Height 41 with a 32 x 32 icon gives a 16 x 16
                    // box at Y = (41 - 16) / 2 = 12.
                    iconRect.Offset (5 + buttonOffset, buttonOffset);

                    if (_iconImage.Width > 16)
                    {
                        iconRect.Width = 16;
                    }

                    if (_iconImage.Height > 16)
                    {
                        iconRect.Height = 16;
                    }

                    iconRect.Y += (Height - iconRect.Height) / 2;

                    e.Graphics.DrawImage(_iconImage,
                        iconRect,  // Location and size to draw image.
                        0,  // X of image to start image
                        0,  // Y of image to start image
                        _iconImage.Width,  // Width of image to draw on Graphics object
                        _iconImage.Height,  // Height of image to draw on Graphics object
                        System.Drawing.GraphicsUnit.Pixel,  // Draw with Pixel units on Graphics object
                        _imageAttributes); // Specifies magenta as a transparant color
                }

                DrawText( e, buttonOffset );

            }
            catch(System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }

        
        /// <summary>
        /// Overrides Control object's OnMouseDown function.
        /// Sends events when mouse event occurs and calls OnTaskBarButtonPressed
        /// </summary>
        /// <param name="e">EventArgs containing the data related to this event.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                // Refresh paints synchronously, so the pressed look is on screen before the event
                // handlers run. The event is raised on every press, even when already pressed. In
                // this class only the Selected setter clears Pressed again.
                if (!Pressed)
                {
                    Pressed = true;
                    Refresh();
                }

                OnTaskBarButtonPressed(e);
            }
            catch(System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMouseDown", ex);
            }
        }
        #endregion // Message handlers
   }
}
