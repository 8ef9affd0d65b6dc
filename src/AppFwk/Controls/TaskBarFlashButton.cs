using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Controls
{
	/// <summary>
	/// The TaskBarFlashButton class provides a task button that 
	/// can blink to attract users attention on certain events.
	/// </summary>
    internal class TaskBarFlashButton : TaskBarButton
	{
        #region Data members
        /// <summary>
        /// Holds blinked button image
        /// </summary>
        private System.Drawing.Image _imageBlink;
        /// <summary>
        /// Holds the SolidBrush for the blinked button
        /// </summary>
        private System.Drawing.SolidBrush _blinkBrush;
        /// <summary>
        /// Holds the Timer for calling BlinkTimer_Tick for every 500 ms
        /// </summary>
        private System.Threading.Timer _blinkTimer;
        /// <summary>
        /// Holds blinked state of the button
        /// </summary>
        private bool _blinkStarted;
        /// <summary>
        /// Holds toggled blinked state of the button
        /// </summary>
        private bool _blink;
        /// <summary>
        /// Holds whether the button has been disposed
        /// </summary>
        private bool _isDisposed;
        #endregion // Data members

		/// <summary>
		/// Constructor. Sets initial properties and loads images for the button.
		/// </summary>
		public TaskBarFlashButton(System.Resources.ResourceManager resourceMgr, System.Drawing.Font font) :
            base(resourceMgr, font)
		{
            // _tpsRM is already set by the base constructor. Blink requests arrive through the
            // reflector category "TASKBARFLASHBUTTON".
            try
            {
                _imageBlink = (System.Drawing.Image)_tpsRM.GetObject("TpsTaskBarButtonBlink.gif"); 
                _blinkBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);

                TafReflector.SubscribeCategory (null, ReflectorMessage, new string[] { "TASKBARFLASHBUTTON" });

                this.Name = "TaskBarFlashButton";
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TaskBarFlashButton", ex);
            }
		}

        ~TaskBarFlashButton()
        {
            try
            {
                Dispose(false);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "~TaskBarFlashButton", ex);
            }
        }

        
        /// <summary>
        /// Overrides Control Dispose function. 
        /// </summary>
        /// <param name="disposing" > Release resources, true if succesful disposing, otherwise false</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unsubscribes on both the explicit and the finalizer path, before anything is
                // released, so no blink message reaches a torn-down button. _isDisposed is this
                // class's own guard, separate from the base one.
                if (!_isDisposed)
                {
                    TafReflector.UnsubscribeCategory (null, ReflectorMessage, new string[] { "TASKBARFLASHBUTTON" });
                    
                    if (disposing)
                    {
                        GC.SuppressFinalize(this);
                        if (_blinkTimer != null)
                        {
                            _blinkTimer.Dispose();
                        }
                        _blinkBrush.Dispose();
                    }
                    base.Dispose(disposing);
                    _isDisposed = true;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Draws displayed text to the button.
        /// </summary>
        /// <param name="e">PaintEventArgs that caused the event</param>
        /// <param name="offset">Adjustment to text offset</param>
        /// <param name="blink">True if the text should be blinked, otherwise false</param>
        protected void DrawText(PaintEventArgs e, int offset, bool blink)
        {
            try
            {
                // Same layout as the base DrawText; blinking only swaps in the white brush.
                Rectangle rect = new Rectangle(0, 0, Width - 28, Height);
                rect.Offset(25 + offset, 0);
                SetDisplayText(e, rect);
                rect.Y = (int)(rect.Height - _textHeight * _textRows) / 2;
                rect.Y += offset;
                
                if (blink)
                {
                    e.Graphics.DrawString(_displayText, _font, _blinkBrush, rect);
                }
                else
                {
                    e.Graphics.DrawString(_displayText, _font, _solidBrush, rect);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DrawText", ex);
            }
        }

        /// <summary>
        /// Sends appropriate events when the control needs to be repainted.
        /// </summary>
        /// <param name="e">The info for the graphical event.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
            try
            {
                int buttonOffset = 0;
                // _blinkStarted is written from the reflector callback; reading it once keeps the
                // image and text colour consistent within one paint.
                bool blink = _blinkStarted;
                System.Drawing.Image buttonImage = null;

                // While blinking, the image alternates between _imageBlink and _imageX regardless
                // of Pressed, with no one-pixel shift.
                if (blink)
                {
                    if (_blink)
                    {
                        buttonImage = _imageBlink;
                    }
                    else
                    {
                        buttonImage = _imageX;
                    }
                }
                else if (Pressed)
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
                    Rectangle buttonRect = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, buttonImage.Width, buttonImage.Height);
                    e.Graphics.DrawImage(buttonImage,
                        buttonRect,  // Location and size to draw image.
                        0,  // X of image to start drawing
                        0,  // Y of image to start drawing
                        buttonImage.Width,  // Width of image to draw on Graphics object
                        buttonImage.Height,  // Height of image to draw on Graphics object
                        System.Drawing.GraphicsUnit.Pixel,  // Draw with Pixel units on Graphics object
                        _imageAttributes);
                }

                if (_iconImage != null)
                {
                    Rectangle iconRect = new Rectangle(0, 0, _iconImage.Width, _iconImage.Height);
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
                        0,  // X of image to start drawing
                        0,  // Y of image to start drawing
                        _iconImage.Width,  // Width of image to draw on Graphics object
                        _iconImage.Height,  // Height of image to draw on Graphics object
                        System.Drawing.GraphicsUnit.Pixel,  // Draw with Pixel units on Graphics object
                        _imageAttributes); // Specifies magenta as a transparant color.
                }

                // White text only while the blink image is shown.
                DrawText (e, buttonOffset, blink && _blink);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
		}

        /// <summary>
        /// Manages reflector messages.
        /// </summary>
        /// <param name="message">Object containing reflector message-specific data</param>
        private void ReflectorMessage(object sender, TafReflectionMessage message)
        {
            try
            {
                // Only messages in this category whose Data is this very button are handled; other
                // buttons ignore them.
                if (message.Category == "TASKBARFLASHBUTTON" && message.Data == this)
                {
                    if (message.Message == "BLINKON")
                    {
                        // A repeated BLINKON is ignored, so a second timer is never started over
                        // the first.
                        if (_blinkStarted)
                        {
                            return;
                        }
                        
                        // _blink starts false, so the first tick, due at once, flips it to true
                        // and shows the blink image. A tick every 500 ms toggles it again, so a
                        // full cycle lasts one second.
                        _blink = false;
                        _blinkTimer = new System.Threading.Timer(new System.Threading.TimerCallback(BlinkTimer_Tick), null, 0, 500);
                        _blinkStarted = true;
                    }
                    else if (message.Message == "BLINKOFF")
                    {
                        // The flag is cleared before the timer is disposed, so a tick already
                        // queued skips its toggle.
                        _blinkStarted = false;
                        if (_blinkTimer != null)
                        {
                            _blinkTimer.Dispose();
                            _blinkTimer = null;
                        }
                        // Synchronize with the main thread.
                        EventHandler invoker = delegate(object d, EventArgs ea)
                            { Refresh(); };

                        // Invoke runs Refresh on the control's thread so the normal image is
                        // redrawn at once. This also happens when no blink was running.
                        Invoke(invoker);
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "ReflectorMessage", ex);
            }
        }

        /// <summary>
        /// Synchronizes with the main thread and performs the actual blinking of the button.
        /// </summary>
        /// <param name="state">An object containing application-specific information relevant to the
        /// method invoked by this delegate, or null.</param>
        private void BlinkTimer_Tick(object state)
        {
            try
            {
                // Timer callbacks run on a thread-pool thread, so _blink is toggled and the
                // control refreshed inside Invoke on the control's thread. Invoke blocks this
                // callback until the repaint is done.
                if (_blinkStarted)
                {
                    // Synchronize with the main thread.
                    EventHandler invoker = delegate (object d, EventArgs ea)
                        {
                            _blink = !_blink;
                            Refresh();
                        };

                    Invoke(invoker);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.HandleException(this, "BlinkTimer_Tick", ex);
            }
        }
	}
}
