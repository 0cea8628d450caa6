/*
 * Keeps one decoded System.Drawing.Image together with the stream it was read from, and owns both:
 * assigning a new stream or disposing disposes the old image and closes the old stream. Each
 * assignment runs under the object's Locker. A decode failure is recorded as an error flag and
 * message instead of being thrown. Each assignment then hands an ImageChanged notification to
 * MessageQueuePoster, and that notification is dropped if the holder is disposing when it runs.
 */
using System;
using DalleZo.Utility;
using System.IO;

namespace DalleZo.Avalanche.WeatherMapSuite
{
    internal class ImageHolder : IDisposable
    {
        public ImageHolder()
        {
        }

        public ImageHolder(Stream imageStream)
        {
            ImageStream = imageStream;
        }

        public void Dispose()
        {
            using (GetLocker())
            {
                // Set before resources are released, so change notifications still queued from
                // earlier assignments are not raised once disposal has begun.
                myIsDisposing = true;
                deinit();
            }
        }

        public System.Drawing.Image Image
        {
            get
            {
                return myImage;
            }
        }

        public Stream ImageStream
        {
            get
            {
                return myImageStream;
            }
            set
            {
                using (GetLocker())
                {
                    try
                    {
                        init(value);
                        // A null stream also counts as success: the holder ends up empty, with no
                        // error.
                        myIsImageError = false;
                    }
                    catch (Exception ex)
                    {
                        myIsImageError = true;
                        myImageErrorText = ex.Message;
                    }

                    // Posted whether or not decoding failed, so listeners should re-read Image,
                    // IsImageError and ImageErrorText after every assignment.
                    FireImageChanged_Async();
                }
            }
        }

        public event EventHandler ImageChanged;

        public bool IsImageError
        {
            get
            {
                return myIsImageError;
            }
        }

        public string ImageErrorText
        {
            get
            {
                return myImageErrorText;
            }
        }

        private void FireImageChanged_Async()
        {
            MessageQueuePoster.Post(new VoidFunction(FireImageChanged));
        }

        private void FireImageChanged()
        {
            if (!myIsDisposing && this.ImageChanged != null)
            {
                this.ImageChanged(this, null);
            }
        }

        private void init(Stream imageStream)
        {
            using (GetLocker())
            {
                deinit();
                if (imageStream == null)
                {
                    return;
                }
                // Stored before decoding, because Image.FromStream needs the stream to stay open
                // for the image's lifetime; if decoding throws, the stream is still tracked and
                // the next deinit closes it.
                myImageStream = imageStream;

                myImage = System.Drawing.Image.FromStream(imageStream);
            }
        }

        private void deinit()
        {
            using (GetLocker())
            {
                // The image is disposed before its backing stream is closed, keeping the stream
                // alive for as long as the image exists.
                if (myImage != null)
                {
                    myImage.Dispose();
                    myImage = null;
                }
                if (myImageStream != null)
                {
                    myImageStream.Close();
                    myImageStream = null;
                }
            }
        }

        private System.IO.Stream myImageStream;
        private System.Drawing.Image myImage;

        private bool myIsDisposing;
        private bool myIsImageError;
        private string myImageErrorText;

        public Locker GetLocker()
        {
            return new Locker(this);
        }
    }
}
