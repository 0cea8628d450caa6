/*
 * Shows one image in a Windows Forms control, stretched to fill the client area. Setting the image
 * stores the control's own clone and, for animated images, registers that clone with
 * ImageAnimator. Each frame change on the animator's thread is passed to MessageQueuePoster, which
 * later calls OnFrameChanged to advance the frame and repaint. The image and its animation flag
 * are shared by these paths and guarded by a Monitor lock on the control.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.WeatherMaps
{
    public class AnimatedPictureBox : Control
    {
        public AnimatedPictureBox()
        {
        }

        public AnimatedPictureBox(Image image)
        {
            Image = image;
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the image stops animation and disposes the clone before the control goes
            // away; Monitor is reentrant, so the setter's own lock does not block here.
            using (GetLocker())
                Image = null;

            base.Dispose(disposing);
        }

        public Image Image
        {
            get
            {
                return myImage;
            }

            set
            {
                using (GetLocker())
                {
                    // Only the object the getter returned counts as unchanged; passing the same
                    // source image again is cloned anew.
                    if (ReferenceEquals(myImage, value))
                        return;

                    if (myImage != null)
                    {
                        // Animation stops before disposal so the animator no longer holds the
                        // disposed image.
                        if (myIsAnimated)
                            ImageAnimator.StopAnimate(myImage, OnFrameChanged_AnimatorThread);

                        myImage.Dispose();
                        myImage = null;
                    }

                    // The control owns and later disposes this clone, leaving the caller's image
                    // alone.
                    myImage = value == null ? null : value.Clone() as Image;

                    myIsAnimated = myImage != null && ImageAnimator.CanAnimate(myImage);
                    if (myIsAnimated)
                        ImageAnimator.Animate(myImage, OnFrameChanged_AnimatorThread);

                    Redraw();
                }
            }
        }

        private void OnFrameChanged_AnimatorThread(object source, EventArgs e)
        {
            MessageQueuePoster.Post(new VoidFunction(OnFrameChanged));
        }

        private void OnFrameChanged()
        {
            using (GetLocker())
            {
                // Frame callbacks posted before disposal can still arrive afterwards.
                if (IsDisposed)
                    return;

                if (myImage != null)
                    ImageAnimator.UpdateFrames(myImage);

                Redraw();
            }
        }

        private void Redraw()
        {
            using (Graphics g = CreateGraphics())
                Redraw(g);
        }

        private void Redraw(Graphics g)
        {
            if (myImage == null)
            {
                using (SolidBrush background = new SolidBrush(BackColor))
                    g.FillRectangle(background, ClientRectangle);
                return;
            }
            
            // The whole source is scaled into the client area: a 100x50 image in a 200x200 control
            // is stretched 2x across and 4x down.
            g.DrawImage(myImage, ClientRectangle, 0, 0, myImage.Width, myImage.Height, GraphicsUnit.Pixel);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (GetLocker())
            {
                if (IsDisposed)
                    return;

                Redraw(e.Graphics);
            }

            base.OnPaint(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            using (GetLocker())
            {
                base.OnSizeChanged(e);
                Redraw();
            }
        }

        public IDisposable GetLocker()
        {
            return new Locker(this);
        }

        private class Locker : IDisposable
        {
            private object myToLock;

            public Locker(object toLock)
            {
                myToLock = toLock;
                if (myToLock != null)
                    Monitor.Enter(myToLock);
            }

            public void Dispose()
            {
                if (myToLock != null)
                    Monitor.Exit(myToLock);
            }
        }

        private Image myImage;
        private bool myIsAnimated;
    }
}
