// Stand-in for UtilityLibrary.Win32.WindowsAPI: the user32/gdi32 declarations the program calls.
// PlaySound is done in managed code (System.Media.SoundPlayer) so that alert sounds also play
// where winmm is not there.
using System;
using System.Media;
using System.Runtime.InteropServices;

namespace UtilityLibrary.Win32
{
	/// <summary>
	/// Win32 functions, structures and constants.
	/// </summary>
	public class WindowsAPI
	{
		public const int WM_PRINT = 0x0317;

		[Flags]
		public enum SNDFLAGS
		{
			SND_SYNC = 0x0000,
			SND_ASYNC = 0x0001,
			SND_NODEFAULT = 0x0002,
			SND_LOOP = 0x0008,
			SND_NOSTOP = 0x0010,
			SND_NOWAIT = 0x00002000,
			SND_PURGE = 0x0040,
			SND_FILENAME = 0x00020000
		}

		[Flags]
		public enum DrawTextFlags
		{
			DT_TOP = 0x00000000,
			DT_LEFT = 0x00000000,
			DT_CENTER = 0x00000001,
			DT_RIGHT = 0x00000002,
			DT_VCENTER = 0x00000004,
			DT_BOTTOM = 0x00000008,
			DT_WORDBREAK = 0x00000010,
			DT_SINGLELINE = 0x00000020,
			DT_CALCRECT = 0x00000400,
			DT_NOPREFIX = 0x00000800,
			DT_END_ELLIPSIS = 0x00008000
		}

		public enum HDCBkMode
		{
			TRANSPARENT = 1,
			OPAQUE = 2
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowLong(IntPtr hWnd, int index);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

		[DllImport("user32.dll")]
		public static extern bool DestroyWindow(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int DrawText(IntPtr hdc, string text, int count, ref RECT rect, DrawTextFlags format);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr gdiObject);

		[DllImport("gdi32.dll")]
		public static extern int SetTextColor(IntPtr hdc, int color);

		[DllImport("gdi32.dll")]
		public static extern int SetBkMode(IntPtr hdc, HDCBkMode mode);

		private static SoundPlayer ourSoundPlayer;

		/// <summary>
		/// Plays a wave file (SND_FILENAME), once or looping (SND_LOOP), waiting for it unless
		/// SND_ASYNC; SND_PURGE first stops what is playing, and a null sound only stops.
		/// Returns 1 on success and 0 when the file cannot be played.
		/// </summary>
		public static int PlaySound(string sound, IntPtr module, SNDFLAGS flags)
		{
			if ((flags & SNDFLAGS.SND_PURGE) != 0 || sound == null)
			{
				if (ourSoundPlayer != null)
				{
					ourSoundPlayer.Stop();
					ourSoundPlayer.Dispose();
					ourSoundPlayer = null;
				}
				if (sound == null)
				{
					return 1;
				}
			}
			try
			{
				SoundPlayer player = new SoundPlayer(sound);
				player.Load();
				if ((flags & SNDFLAGS.SND_LOOP) != 0)
				{
					player.PlayLooping();
				}
				else if ((flags & SNDFLAGS.SND_ASYNC) != 0)
				{
					player.Play();
				}
				else
				{
					player.PlaySync();
				}
				ourSoundPlayer = player;
				return 1;
			}
			catch (Exception)
			{
				return 0;
			}
		}
	}
}
