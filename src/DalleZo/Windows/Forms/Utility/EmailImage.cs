namespace DalleZo.Windows.Forms.Utility
{
	using System;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;
	using DalleZo.Utility;
	using DalleZo.Unmanaged.Utility;

	/// <summary>
	/// Allows attachment of an text/image pair to an email message.
	/// </summary>
	/// <remarks>
	/// This operates by definition of Window's contracts including, Mapi. The image is attached to the email as an attachment with the
	/// attachment name provided along with an extension of '.png', and is saved in a temporary location. The email window is supposed to
	/// be displayed so that the end user can send the email as desired with all default behaviours intact.
	/// </remarks>
	public class EmailImage
	{
		/// <summary>
		/// Shows the email window, on a separate thread, with the given image attached.
		/// </summary>
		/// <param name="image">The image to be attached. Image's lifecycle is taken over by this class.</param>
		/// <param name="attachmentFileNameWithoutExtension">The file name to be used for the attachment.</param>
		/// <param name="subject">The subject line.</param>
		/// <param name="body">The text to be placed in the body field of the mail message.</param>
		public static void ShowEmailWindow(Image image, string attachmentFileNameWithoutExtension, string subject, string body)
		{
			Param.NotNull(image, attachmentFileNameWithoutExtension);

			// The worker thread takes ownership of the image and disposes it when it finishes, so
			// the caller must not use or dispose the image after this call.
			Thread thread = new Thread(new ShowEmailWindowThread(image, attachmentFileNameWithoutExtension, subject, body).ThreadProc);
			// A background thread does not keep the process alive; if the application exits, the
			// email thread ends with it.
			thread.IsBackground = true;
			// The apartment state must be set before Start; setting it on a running thread throws.
			thread.SetApartmentState(ApartmentState.STA); // required by emailing logic.
			thread.Start();
		}

		/// <summary>
		/// Shows the email window with a snapshot of the client area of the control.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="attachmentFileNameWithoutExtension"></param>
		/// <param name="subject"></param>
		/// <param name="body"></param>
		/// <remarks>
		/// This snapshot is taken as a static bitmap of the control immediately. Further changes to the control after the snapshot
		/// is taken will not be rendered.
		/// This function calls EmailImage.ShowEmailWindow after taking the snapshot.
		/// </remarks>
		public static void TakeSnapshotAndShowEmailWindow(Control control, string attachmentFileNameWithoutExtension, string subject, string body)
		{
			Param.NotNull(control);
			EmailImage.ShowEmailWindow(FormBitmap.GetClientArea(control), attachmentFileNameWithoutExtension, subject, body);
		}

		/// <summary>
		/// Helper class to support thread based initiation.
		/// </summary>
		private class ShowEmailWindowThread
		{
			private readonly Image myImage;
			private readonly string myAttachmentNameWithoutExtension;
			private readonly string mySubject;
			private readonly string myBody;

			public ShowEmailWindowThread(Image image, string attachmentFileNameWithoutExtension, string subject, string body)
			{
				this.myImage = image;
				this.myAttachmentNameWithoutExtension = attachmentFileNameWithoutExtension;
				this.mySubject = subject;
				this.myBody = body;
			}

			public void ThreadProc()
			{
				string attachmentName = myAttachmentNameWithoutExtension + ".png";
				// Example: root "chart" gives "chart0.png" in the temp folder, or "chart1.png" if
				// that file already exists. The attachment itself is still named "chart.png".
				string tempFileName = GetTempFileName(myAttachmentNameWithoutExtension, "png");

				string recipient = null;
				try
				{
					try
					{
						myImage.Save(tempFileName, ImageFormat.Png);
					}
					catch(Exception ex)
					{
						MessageBox.Show("Error saving temporary file: \n" + ex.Message);
						// Returning here still passes through the finally block, so the image is
						// disposed on this path too.
						return;
					}

					int rc = EmailUtility.InitSendMail(recipient, mySubject, myBody, tempFileName, attachmentName);
					if(EmailUtility.IsError(rc))
					{
						string err = EmailUtility.ErrorDescription(rc);
						MessageBox.Show(err, "Email Sending Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}

					// The temporary file is deleted whether InitSendMail reported success or an
					// error.
					File.Delete(tempFileName);
				}
				finally
				{
					// The image is disposed on every path, including a failed save.
					myImage.Dispose();
				}
			}
		}

		/// <summary>
		/// Generates a new tempfile with a given name root and extension, suffixing digits to the end of the name
		/// to generate a unique file name.
		/// </summary>
		/// <param name="nameRoot"></param>
		/// <param name="ext"></param>
		/// <returns></returns>
		private static string GetTempFileName(string nameRoot, string ext)
		{
			string dir = Path.GetTempPath();

			string result;
			// The suffix starts at 0, so even the first candidate name carries a digit.
			int suffix = 0;
			do
			{
				result = Path.Combine(dir, nameRoot + suffix.ToString() + "." + ext);
				++suffix;
			}
			while(File.Exists(result));

			return result;
		}
	}
}
