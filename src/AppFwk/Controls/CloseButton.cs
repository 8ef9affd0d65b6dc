using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls
{
    /// <summary>
    /// Contains CloseButton class
    /// Provides close button for the TPApplication
    /// </summary>
    public class CloseButton : System.Windows.Forms.Control
    {
        #region Data members
        /// <summary>
        /// Holds certain resource managers
        /// </summary>
        private System.Resources.ResourceManager _tpsRM = null;
        /// <summary>
        /// Holds normal button image
        /// </summary>
        private System.Drawing.Image _image;
        /// <summary>
        /// Holds selected button image
        /// </summary>
        private System.Drawing.Image _imageSel;
        /// <summary>
        /// Holds disabled button image
        /// </summary>
        private System.Drawing.Image _imageDisabled;
        /// <summary>
        /// Holds whether the button was pressed
        /// </summary>
        private bool _selected;
        /// <summary>
        /// stops reentrant clicks on the button
        /// </summary>
        private bool _clickProcessing;
        /// <summary>
        /// Describes how to color the background image
        /// of buttons.
        /// </summary>
        private System.Drawing.Imaging.ImageAttributes _imageAttribute;
        #endregion // Data members

        /// <summary>
        /// Constructor. Sets initial properties and loads images for the button.
        /// </summary>
        public CloseButton(System.Resources.ResourceManager resourceMgr)
        {
            // Loads the three state images from resourceMgr. A null resourceMgr makes GetObject
            // throw NullReferenceException, which goes to GenerateException. A missing resource
            // only leaves that image null, and OnPaint then draws nothing for that state.
            try
            {
                InitializeComponent();
                _selected = false;
                _tpsRM = resourceMgr;
                _imageAttribute = new System.Drawing.Imaging.ImageAttributes();
                // Pixels of exactly Color.Pink in the images are drawn transparent.
                _imageAttribute.SetColorKey(System.Drawing.Color.Pink, System.Drawing.Color.Pink);
                _image = (System.Drawing.Image)_tpsRM.GetObject("TpsCloseButton.png");
                _imageSel = (System.Drawing.Image)_tpsRM.GetObject("TpsCloseButtonSel.png");
                _imageDisabled = (System.Drawing.Image)_tpsRM.GetObject("TpsCloseButtonDisabled.png"); 

                this.Name = "CloseButton";
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseButton", ex);
            }
        }
        
        /// <summary>
        /// This sets the initial display properties for the CloseButton.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                this.Size = new System.Drawing.Size(90, 45);
                this.BackColor = System.Drawing.Color.White;
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
            }
        }

        /// <summary>
        /// Overrides Control object OnPaint function.
        /// Draws button depending whether the button is disabled, close applaction.
        /// </summary> 
        /// <param name="e">PaintEventArgs that caused the event</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                System.Drawing.Image currentImage;

                // Disabled is checked first, so a button disabled while held down still shows the
                // disabled image.
                if (!this.Enabled)
                {
                    currentImage = _imageDisabled;
                }
                else if (_selected)
                {
                    currentImage = _imageSel;
                }
                else
                {
                    currentImage = _image;
                }

                if ((currentImage != null) && (_imageAttribute != null))
                {
                    // The whole image is stretched into ClientRectangle, so it follows the control
                    // size (90 x 45 by default) rather than the image size.
                    e.Graphics.DrawImage(currentImage, this.ClientRectangle, 0, 0,
                        currentImage.Width, currentImage.Height,
                        System.Drawing.GraphicsUnit.Pixel, _imageAttribute);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }
        #region Mouse/Key handlers

        /// <summary>
        /// Overrides Control object OnMouseDown function.
        /// Handles the mouse down event on a CloseButton.
        /// </summary> 
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                // While a click handler is still running (for instance one that pumps messages),
                // presses are ignored, so no selected image shows and no new click is armed.
                if(_clickProcessing)
                {
                    return;
                }
                _selected = true;
                this.Invalidate();
                base.OnMouseDown(e);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMouseDown", ex);
            }
        }

        /// <summary>
        /// Overrides Control object OnMouseUp function.
        /// Handles the mouse up event on a CloseButton.
        /// </summary> 
        protected override void OnMouseUp(MouseEventArgs e)
        {
            try
            {
                // Cleared on every release, whether or not the pointer is still over the button.
                _selected = false;
                this.Invalidate();
                base.OnMouseUp(e);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnMouseUp", ex);
            }
        }


        /// <summary>
        /// Handles event that occurs when the state of button changes.
        /// </summary>
        protected override void OnEnabledChanged(System.EventArgs e)
        {
            try
            {
                base.OnEnabledChanged (e);
                // Repaint so OnPaint switches to or from the disabled image.
                this.Invalidate();
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnEnabledChanged", ex);
            }
        }

        #endregion // Mouse/Key Handlers

        /// <summary>
        /// Overrides Control object OnClick function.  Prevents reentrant
        /// calls on the click event.
        /// </summary>
        protected override void OnClick(System.EventArgs e)
        {
            try
            {
                // A Click is acted on only after a press on this button set _selected; a Click
                // with no preceding press, or one arriving while the handler still runs, is
                // dropped.
                if(_clickProcessing || (false == _selected))
                {
                    return;
                }
                _clickProcessing = true;
                base.OnClick(e);
                _clickProcessing = false;
            }
            catch (System.Exception ex)
            {
                // The flag is reset on failure too, otherwise the guard would swallow every later
                // click.
                _clickProcessing = false;
                ExceptionHelp.HandleException(this, "OnClick", ex);
            }
        }
        /// <summary>
        /// Returns CloseButton class name
        /// </summary>
        /// <returns>The class name</returns>
        public override string ToString()
        {
            return "CloseButton";
        }

    }
}
