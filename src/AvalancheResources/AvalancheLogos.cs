using System;
using System.Drawing;

namespace AvalancheResources
{
	/// <summary>
	/// This class provides company logos from embedded resources.
	/// </summary>
	public class AvalancheLogos
	{
		/// <summary>
		/// Holders start with no image and are filled on first access from the active brand record.
		/// </summary>
		private static ImageHolder ourErrorMessage = new ImageHolder(null, Color.Empty, true);
		private static ImageHolder ourLogin = new ImageHolder(null, Color.Empty, true);
		private static ImageHolder ourSplash = new ImageHolder(null, Color.Empty, true);
		private static ImageHolder ourHelpAbout = new ImageHolder(null, Color.Empty, true);

		/// <summary>
		/// Gets error message logo.
		/// </summary>
		public static Image ErrorMessage
		{
			get
			{
                // The image is refreshed on every read, so a brand change shows up without the
                // holder being rebuilt.
                ourErrorMessage.UpdateImage(CompanyInfoSet.DefaultRecord.ErrorLogo);
                return ourErrorMessage.Image;
			}
		}

		/// <summary>
		/// Gets login window logo.
		/// </summary>
		public static Image Login
		{
			get
			{
                ourLogin.UpdateImage(CompanyInfoSet.DefaultRecord.LoginLogo);
			    return ourLogin.Image;
			}
		}

		/// <summary>
		/// Gets splash window logo.
		/// </summary>
		public static Image Splash
		{
			get
			{
                ourSplash.UpdateImage(CompanyInfoSet.DefaultRecord.SplashLogo);
			    return ourSplash.Image;
			}
		}

		/// <summary>
		/// Gets about window logo.
		/// </summary>
		public static Image HelpAbout
		{
			get
			{
                ourHelpAbout.UpdateImage(CompanyInfoSet.DefaultRecord.HelpAboutLogo);
			    return ourHelpAbout.Image;
			}
		}

        /// <summary>
        /// Subscribing in the static constructor ties this class to CompanyInfoSet for the life of
        /// the process.
        /// </summary>
        static AvalancheLogos()
        {
            CompanyInfoSet.DefaultBrandChanged += new EventHandler(CompanyInfoSet_DefaultBrandChanged);
        }

        public static event EventHandler Changed;
        
        static void CompanyInfoSet_DefaultBrandChanged(object sender, EventArgs e)
        {
            // Listeners receive null sender and args and should re-read the logo properties rather
            // than inspect the arguments.
            if (Changed != null)
                Changed(null, null);
        }
	}
}
