/*
 * Keeps a theme's colours in one 41-slot Color array, where each named property reads and writes
 * one fixed slot. Only the slots ValidEntry accepts (4 to 16, 25 to 28 and 36 to 40) carry
 * meaning. The constructor fills those slots with defaults through the properties, SetThemeColors
 * swaps in a whole array, and DebugUnit prints the meaningful slots. The preview renderer reads
 * the colours through the properties and uses backGroundBitmap to find the background picture.
 */
using System;
using System.Drawing;

namespace NorvaVia.ThemeBuilder
{
	public class ThemeData
	{
		/// <summary>
		/// Default background file name; the preview renderer also compares backGroundBitmap
		/// against it to decide whether to put the Data folder path in front.
		/// </summary>
		public static string tdywater = "tdywater.gif";

		public Color todayText { get { return themeColors[4]; } set { themeColors[4] = value; } }
		public Color navigationBar1 { get { return themeColors[5]; } set { themeColors[5] = value; } }
		public Color today1 { get { return themeColors[6]; } set { themeColors[6] = value; } }
		public Color command1 { get { return themeColors[7]; } set { themeColors[7] = value; } }
		public Color navigationBar2 { get { return themeColors[8]; } set { themeColors[8] = value; } }
		public Color navigationBarText { get { return themeColors[9]; } set { themeColors[9] = value; } }
		public Color navigationTray { get { return themeColors[10]; } set { themeColors[10] = value; } }
		public Color navigationTrayBack { get { return themeColors[11]; } set { themeColors[11] = Color.FromArgb(192,192,192); } }
		public Color navigationIconHigh { get { return themeColors[12]; } set { themeColors[12] = Color.FromArgb(128,128,128); } }
		public Color message1 { get { return themeColors[13]; } set { themeColors[13] = value; } }
		public Color message2 { get { return themeColors[14]; } set { themeColors[14] = value; } }
		public Color listLeft2 { get { return themeColors[15]; } set { themeColors[15] = value; } }
		public Color listRight2 { get { return themeColors[16]; } set { themeColors[16] = value; } }

		public Color importantMessage1 { get { return themeColors[25]; } set { themeColors[25] = value; } }
		public Color importantMessage2 { get { return themeColors[26]; } set { themeColors[26] = value; } }
		public Color messageText { get { return themeColors[27]; } set { themeColors[27] = value; } }
		public Color importantMessageText { get { return themeColors[28]; } set { themeColors[28] = value; } }
		public Color listLeft1 { get { return themeColors[36]; } set { themeColors[36] = value; } }
		public Color listRight1 { get { return themeColors[37]; } set { themeColors[37] = value; } }
		public Color unknown { get { return themeColors[38]; } set { themeColors[38] = Color.FromArgb(194,6,5); } }
		public Color startMenuText { get { return themeColors[39]; } set { themeColors[39] = value; } }
		public Color dots { get { return themeColors[40]; } set { themeColors[40] = value; } }

		/// <summary>
		/// Slots that no property uses (0 to 3, 17 to 24, 29 to 35) keep the default Color value.
		/// The properties index this field directly, so they follow whatever array SetThemeColors
		/// stores.
		/// </summary>
		public Color[] themeColors = new Color[41];
		public string backGroundBitmap = tdywater;

		public ThemeData()
		{
			// Public defaults
			todayText = Color.DarkBlue;
			navigationBar1 = Color.FromArgb(0,128,255);
			today1 = Color.LightBlue;
			command1 = Color.FromArgb(185,201,255);
			navigationBar2 = Color.FromArgb(0,0,160);
			navigationBarText = Color.White;
			navigationTray = Color.FromArgb(228,78,5);
			navigationTrayBack = Color.FromArgb(192,192,192);
			message1 = Color.FromArgb(0,0,247);
			message2 = Color.FromArgb(0,0,247);
			listLeft2 = Color.FromArgb(255,255,255);
			listRight2 = Color.FromArgb(244,240,236);
			importantMessage1 = Color.FromArgb(176,0,84);
			importantMessage2 = Color.FromArgb(255,0,0);
			messageText = Color.FromArgb(255,255,255);
			importantMessageText = Color.FromArgb(255,255,255);
			listLeft1 = Color.FromArgb(254,254,255);
			listRight1 = Color.FromArgb(217,204,192);
			unknown = Color.FromArgb(194,6,5);
			startMenuText = Color.FromArgb(255,255,255);
			dots = Color.FromArgb(0,0,247);
		}

		public void SetThemeColors(Color[] input)
		{
			// Only the length is checked, and the caller's own array is kept, so later changes the
			// caller makes to it show through the properties. A null argument fails at the Length
			// read.
			if (input.Length != 41) throw new Exception("ThemeData input is not a length 41 array!");
			themeColors = input;
		}

		public void DebugUnit()
		{
			// Each printed line is the slot number followed by the colour's text form.
			for (int i = 0; i < themeColors.Length; i++) if (ValidEntry(i)) Console.WriteLine(i + " - " + Convert.ToString(themeColors[i]));
		}

		public static bool ValidEntry(int id)
		{
			// Example: 3 and 20 return false, while 4, 26 and 40 return true. The accepted ranges
			// are exactly the 22 slots the properties use.
			if (id < 4) return false;
			if (id > 16 && id < 25) return false;
			if (id > 28 && id < 36) return false;
			if (id > 40) return false;
			return true;
		}
	}
}
