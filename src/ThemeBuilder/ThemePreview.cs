/*
 * Draws a preview of a Today screen for a theme: a gradient navigation bar on top, the background
 * picture in the middle and a command bar at the bottom, coloured from themeData. ChangeMode sets
 * the screen size, bar height, font and icon scale for a DisplayMode. Every layout helper derives
 * its rectangle or position from those values, so a mode change shows on the next previewBitmap
 * call. previewBitmap loads its pictures from a Data folder beside the assembly and returns a new
 * bitmap the caller owns.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;

namespace NorvaVia.ThemeBuilder
{
	public class ThemePreview
	{           
		// Control Props
		private int Multiplier = 1;
		/// <summary>
		/// Chooses which start menu picture previewBitmap loads; set by ChangeMode.
		/// </summary>
		public DisplayMode dispMode;

		// Have to run as function
		private float centreY(Graphics g) { return (barHeight-g.MeasureString("Start",mainFont).Height)/2; }

		// Variables
		private Size backgroundSize = new Size(320,294);
		private int barHeight = 26;
		private Font mainFont = new Font("Microsoft Sans Serif",8,FontStyle.Bold);
		/// <summary>
		/// Read at each render, so colour changes show on the next previewBitmap call.
		/// </summary>
		public ThemeData themeData = new ThemeData();
         
		// Constructor
		public ThemePreview()
		{
			// Replaces the field initial values, so a new preview has a 240 by 268 background with
			// 26-pixel bars.
			ChangeMode(DisplayMode.QVGA_Portrait);
		}	

		/// <summary>
		/// Adds one bar above and one below the background; for QVGA_Portrait that is 240 by
		/// 268+52, giving 240 by 320.
		/// </summary>
		public Size FullSize() { return new Size(backgroundSize.Width,backgroundSize.Height+barHeight*2); }
		public Rectangle navigationBarRect() { return new Rectangle(0,0,backgroundSize.Width,barHeight); }
		public Rectangle backGroundRect() { return new Rectangle(0,barHeight,backgroundSize.Width,backgroundSize.Height); }
		/// <summary>
		/// The bar sits at the bottom of the full size, for example at y 320-26=294.
		/// </summary>
		public Rectangle commandBarRect() { return new Rectangle(0,(FullSize().Height-barHeight),backgroundSize.Width,barHeight); }
		/// <summary>
		/// Clock text starts at a fixed fraction of the width. At 240 wide that is about 189.6, and
		/// the two status icons sit one and two bar widths to its left, at 163 and 137.
		/// </summary>
		public float clockX() { return (float)(backgroundSize.Width*0.789916); }
		public int CritialX() { return (int)(clockX()-barHeight-barHeight); }
		public int VoiceX() { return (int)(clockX()-barHeight); }

		// Slow Measure String For Specialised Purposes
		public SizeF TextSize2(Graphics g,string aText,Font aFont)
		{
			SizeF baseSize = g.MeasureString(aText,aFont);
			int hopDistance = (int)baseSize.Width/50;
			// Text narrower than 50 pixels gives a step of zero, which would make the column loop
			// below never end.
			if (hopDistance==0) hopDistance = 1;
			Bitmap surface = new Bitmap((int)baseSize.Width+1,(int)baseSize.Height+1);
			Graphics gs = Graphics.FromImage(surface); 
			try
			{
				gs.FillRectangle(new SolidBrush(Color.White),new Rectangle(0,0,(int)baseSize.Width+1,(int)baseSize.Height+1));
				gs.DrawString(aText,aFont,new SolidBrush(Color.Black),new PointF(0,0));
				// Columns are checked from the right edge leftward, and each column from the
				// bottom up, so the first dark pixel marks the right end of the ink. The height
				// stays the measured height. A measured width of 120 gives a step of 2 columns.
				for (int w = (int)baseSize.Width-1; w>0; w-=hopDistance) for (int h = (int)baseSize.Height-1; h>0; h--) if (surface.GetPixel(w,h).R<200) return(new SizeF(w,baseSize.Height)); // Found a block in the middle							
			}
			catch
			{
				// Any drawing or pixel failure falls back to the plain measurement.
				return baseSize;
			}
			finally
			{
				// Also runs on the early return inside the loop, so the scratch bitmap is released
				// on every path.
				gs.Dispose();
				surface.Dispose();			
			}
			return baseSize;
		}

		public Bitmap previewBitmap(bool startMenu)
		{			
			string fileAssy = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			string loc = Path.GetDirectoryName(fileAssy);
			string target = Path.Combine(loc,"Data")+Path.DirectorySeparatorChar;

			// Only the default name gets the folder in front. After that the field holds a full
			// path, so later calls leave it as it is, and a custom path is used as given.
			if (themeData.backGroundBitmap==ThemeData.tdywater) themeData.backGroundBitmap = target+themeData.backGroundBitmap;
			Bitmap backGround = new Bitmap(themeData.backGroundBitmap);	
			// These are made after the picture is opened, so a missing picture throws before they exist.
			Bitmap returner = new Bitmap(FullSize().Width,FullSize().Height);
			// Icon pictures treat black as transparent, while the clock picture treats white as
			// transparent.
			Bitmap flag = new Bitmap(target+"Flag.png"); flag.MakeTransparent(Color.Black);
			Bitmap critialIcon = new Bitmap(target+"Critial.png"); critialIcon.MakeTransparent(Color.Black);
			Bitmap voiceIcon = new Bitmap(target+"Voice.png"); voiceIcon.MakeTransparent(Color.Black);
			Bitmap dateClock = new Bitmap(target+"Clock.png"); dateClock.MakeTransparent(Color.White);
			Graphics g = Graphics.FromImage(returner);
			try 
			{
				// Navigation Bar
				g.FillRectangle(new LinearGradientBrush(new Point(0,0),new Point(backgroundSize.Width,barHeight),themeData.navigationBar1,themeData.navigationBar2),navigationBarRect());
				g.DrawImage(flag,new Rectangle(0,0,barHeight,barHeight),new Rectangle(0,0,flag.Width,flag.Height),GraphicsUnit.Pixel);
				g.DrawImage(critialIcon,new RectangleF(CritialX(),0,barHeight,barHeight),new Rectangle(0,0,critialIcon.Width,critialIcon.Height),GraphicsUnit.Pixel);
				g.DrawImage(voiceIcon,new RectangleF(VoiceX(),0,barHeight,barHeight),new Rectangle(0,0,voiceIcon.Width,voiceIcon.Height),GraphicsUnit.Pixel);
				g.DrawString("08:48",mainFont,new SolidBrush(themeData.navigationBarText),clockX(),centreY(g));
				g.DrawLine(new Pen(themeData.navigationBarText),barHeight+1,0,barHeight+1,barHeight);
				g.DrawString("Start",mainFont,new SolidBrush(themeData.navigationBarText),barHeight+2,centreY(g));

				// Main Background Graphics
				g.FillRectangle(new TextureBrush(backGround),backGroundRect());
				// The texture brush has already tiled the area, so parts that this single unscaled
				// copy does not cover still show the picture.
				g.DrawImage(backGround,backGroundRect().Left,backGroundRect().Top);
				
				// Command Bar
				g.FillRectangle(new SolidBrush(themeData.command1),commandBarRect());
				g.DrawString("New",mainFont,new SolidBrush(themeData.todayText),2,commandBarRect().Top+centreY(g));

				// Rectangles
				g.DrawRectangle(new Pen(new SolidBrush(themeData.today1)),navigationBarRect().Left,navigationBarRect().Top,navigationBarRect().Width-1,navigationBarRect().Height-1);
				g.DrawRectangle(new Pen(new SolidBrush(themeData.today1)),backGroundRect().Left,backGroundRect().Top,backGroundRect().Width-1,backGroundRect().Height);
				g.DrawRectangle(Pens.Black,0,0,FullSize().Width-1,FullSize().Height-1);
				g.DrawRectangle(Pens.Black,commandBarRect().Left,commandBarRect().Top,commandBarRect().Width-1,commandBarRect().Height-1);
								
				// Day & Date
				g.DrawImage(dateClock,new RectangleF(0,backGroundRect().Top,dateClock.Width*Multiplier,dateClock.Height*Multiplier),new Rectangle(0,0,dateClock.Width,dateClock.Height),GraphicsUnit.Pixel);
				// Places the date so that its measured text height ends at the bottom of the
				// scaled clock picture; only the height of the TextSize2 result is used.
				g.DrawString("Monday, August 14, 2006",mainFont,new SolidBrush(themeData.todayText),(barHeight+2),backGroundRect().Top+dateClock.Height*Multiplier-TextSize2(g,"Test",mainFont).Height);
				g.DrawLine(new Pen(themeData.today1),0,backGroundRect().Top+dateClock.Height*Multiplier+3,backGroundRect().Width,backGroundRect().Top+dateClock.Height*Multiplier+3);

				// Start Menu
				if (startMenu) 
				{
					Bitmap startMenuBitmap;
					// Both portrait modes use the portrait menu picture; every other mode,
					// including VGA and QVGA, uses the landscape one.
					switch (dispMode) 
					{
						case DisplayMode.QVGA_Portrait: startMenuBitmap = new Bitmap(target+"MenuP.png"); break;
						case DisplayMode.VGA_Portrait: startMenuBitmap = new Bitmap(target+"MenuP.png"); break;
						default: startMenuBitmap = new Bitmap(target+"MenuL.png"); break;
					}
					startMenuBitmap.MakeTransparent(Color.White);
					RectangleF dst2 = new RectangleF(0,backGroundRect().Top,startMenuBitmap.Width*Multiplier,startMenuBitmap.Height*Multiplier);
					// The clip limits the repainted background to the menu area, covering the
					// clock and date drawn there. It stays on g for the rest of this block.
					g.Clip = new Region(dst2);					
					g.FillRectangle(new TextureBrush(backGround),dst2);
					g.DrawImage(backGround,backGroundRect().Left,backGroundRect().Top);
					g.DrawImage(startMenuBitmap,new RectangleF(0,backGroundRect().Top,startMenuBitmap.Width*Multiplier,startMenuBitmap.Height*Multiplier),new Rectangle(0,0,startMenuBitmap.Width,startMenuBitmap.Height),GraphicsUnit.Pixel);
					startMenuBitmap.Dispose();
				}
			}
			finally 
			{ 
				// The returned bitmap is left open for the caller. Only the loaded pictures and
				// the Graphics are released here, even when drawing throws.
				flag.Dispose();
				critialIcon.Dispose();
				voiceIcon.Dispose();
				dateClock.Dispose();
				backGround.Dispose(); 
				g.Dispose();
			}
			return returner;
		}

		public void ChangeMode(DisplayMode mode)
		{
			dispMode = mode;
			// Kept so that the font this mode replaces can be released after the switch.
			Font oldFont = mainFont;
			switch (mode)
			{
					//InitMode
				case DisplayMode.VGA: backgroundSize = new Size(640,536); barHeight = 52; mainFont = new Font("Microsoft Sans Serif",16,FontStyle.Bold); Multiplier = 2; break;
				case DisplayMode.VGA_Portrait: backgroundSize = new Size(480,536); barHeight = 52; mainFont = new Font("Microsoft Sans Serif",16,FontStyle.Bold); Multiplier = 2; break;
				case DisplayMode.VGA_Landscape: backgroundSize = new Size(640,376); barHeight = 52; mainFont = new Font("Microsoft Sans Serif",16,FontStyle.Bold); Multiplier = 2; break;
				case DisplayMode.QVGA: backgroundSize = new Size(320,268); barHeight = 26; mainFont = new Font("Microsoft Sans Serif",8,FontStyle.Bold); Multiplier = 1; break;				
				case DisplayMode.QVGA_Portrait: backgroundSize = new Size(240,268); barHeight = 26; mainFont = new Font("Microsoft Sans Serif",8,FontStyle.Bold); Multiplier = 1; break;				
				case DisplayMode.QVGA_Landscape: backgroundSize = new Size(320,188); barHeight = 26; mainFont = new Font("Microsoft Sans Serif",8,FontStyle.Bold); Multiplier = 1; break;				
			}	
			// A mode not in the switch leaves all four values and the font as they were, so in
			// that case nothing is disposed.
			if (mainFont != oldFont) oldFont.Dispose();
		}
	}
}
