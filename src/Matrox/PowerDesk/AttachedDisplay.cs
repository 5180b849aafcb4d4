using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using Matrox.PowerDesk.Win32Wrapper;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{

	/// <summary>
	/// The AttachedDisplay class contains information about displays that are currently 
	/// attached to the desktop.
	/// </summary>
	/// <remarks>
    /// AttachedDisplay objects allow advanced display control and information retrieval.
	/// </remarks>
	[Serializable]
	public class AttachedDisplay : Display 
	{
		/// <summary>
		/// Retrieves a list of all attached displays.
		/// </summary>
		public static AttachedDisplay[] AllAttachedDisplays 
		{ 
			get
			{
				// Only attached devices are wrapped. Each AttachedDisplay re-enumerates by name,
				// so the whole list costs one device scan per display.
				ArrayList allAttachedDisplays = new ArrayList();
				foreach (Display display in Display.AllDisplays) 
				{
					if (display.AttachedToDesktop) 
						allAttachedDisplays.Add(display.AttachedDisplay);
				}
				return (AttachedDisplay[])allAttachedDisplays.ToArray(typeof(AttachedDisplay));
			}
		}

		/// <summary>
		/// Retrieves a list of all attached displays manufactured by Matrox Graphics.
		/// </summary>
		public static AttachedDisplay[] AllMatroxAttachedDisplays 
		{ 
			get
			{
				ArrayList matroxDisplays = new ArrayList();
				foreach (AttachedDisplay display in AllAttachedDisplays) 
				{
					if (display.IsMatrox) 
						matroxDisplays.Add(display);
				}
				return (AttachedDisplay[])matroxDisplays.ToArray(typeof(AttachedDisplay));
			}
		}
		
		/// <summary>
		/// Retrieves a list of all attached displays manufactured by Matrox and that are PowerDesk compatible.
		/// Older display models (Millennium)  with early drivers won't qualify.
		/// </summary>
		public static AttachedDisplay[] AllPowerDeskCompatibleAttachedDisplays 
		{ 
			get
			{
				ArrayList powerDeskDisplays = new ArrayList();
				// Each candidate runs a driver query, and any exception during the query counts as
				// not compatible.
				foreach (AttachedDisplay display in AllMatroxAttachedDisplays) 
				{
					if (display.PowerDeskCompatible) 
						powerDeskDisplays.Add(display);
				}
				return (AttachedDisplay[])powerDeskDisplays.ToArray(typeof(AttachedDisplay));
			}
		}

		/// <summary>
		/// Retrieves the primary attached display.
		/// </summary>
		/// <exception cref="ApplicationException">
		/// No primary display found.
		/// </exception>
		public static AttachedDisplay PrimaryDisplay
		{
			get 
			{
				// Throws rather than returning null when no attached display carries the primary
				// flag.
				foreach (AttachedDisplay display in AllAttachedDisplays)
				{
					if (display.Primary) 
						return display;
				}
				throw new ApplicationException("No primary display found.");
			}
		}

		/// <summary>
		/// Determines whether the specified name represents an attached display.
		/// </summary>
		/// <param name="name">Name of the display to test</param>
		/// <returns>true if an attached display exists; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="name"/> parameter is <b>null</b>.</exception>
		public static bool IsValid(string name)
		{
			int indexDisplay = 0;

			if (name == null)
				throw new ArgumentNullException("name");

			Win32.DISPLAY_DEVICE displayDevice = new Win32.DISPLAY_DEVICE();
			displayDevice.cb = Marshal.SizeOf(displayDevice);
			while (Win32.EnumDisplayDevices(null, indexDisplay, ref displayDevice, 0))
			{
				// Same test as Display.IsValid, plus a check that the attached flag equals 1.
				if ((displayDevice.StateFlags & Win32.DISPLAY_DEVICE_MIRRORING_DRIVER) == 0 && 
					(displayDevice.StateFlags & Win32.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) == 1 &&
					displayDevice.DeviceName == name)
					return true;
				indexDisplay++;
			}
			return false;
		}

		/// <summary>
		/// Retrieves an <see cref="AttachedDisplay"/> object for the display with the specified name.
		/// </summary>
		/// <param name="name">Name of the display to retrieve</param>
		/// <returns>The display matching the specified name.</returns>
		/// <exception cref="ArgumentException">
		/// The specified name represents a display that is not attached to the desktop.
		/// </exception>
		public static AttachedDisplay FromName(string name)
		{
			return new AttachedDisplay(name);
		}

		/// <summary>
		/// Retrieves an <see cref="AttachedDisplay"/> object for the display where the specified point is located.
        /// </summary>
        /// <param name="point">Point to search in.</param>
        /// <returns>The display matching the specified point.</returns>
        /// <exception cref="ArgumentException">
        /// The specified point is not inside an attached display.
        /// </exception>
        public static AttachedDisplay FromPoint(Point point)
		{
			foreach (AttachedDisplay display in AllAttachedDisplays)
			{
				// Rectangle.Contains excludes the right and bottom edges, so a point on a shared
				// boundary belongs to the display on its right or below.
				if (display.Area.Contains(point))
					return display;
			}
			throw new ArgumentException("Coordinate not inside an attached display.", "point");
		}
        /// <summary>
        /// Retrieves an <see cref="AttachedDisplay"/> object for the display where the specified point is located.
        /// </summary>
        /// <param name="point">Point to search in.</param>
        /// <returns>The display matching the specified point.  If no attached display is found to match, the display nearest to the specified point is returned.</returns>
        public static AttachedDisplay FromPointNearest(Point point)
        {
            try
            {
                return FromPoint(point);
            }
            catch (System.ArgumentException) {}
            //the below code is for when no display is found to match.  Find one to be closest to the point...
                AttachedDisplay nearestDisplay = null;
                int min_distance = int.MaxValue;
                foreach (AttachedDisplay attachedDisplay in AttachedDisplay.AllAttachedDisplays)
                {
                    int distance = DistanceAlgos.RectToPointDistance(attachedDisplay.Area, point);
                    if (distance < min_distance)
                    {
                        min_distance = distance;
                        nearestDisplay = attachedDisplay;
                    }
                }
                return nearestDisplay;
        }

		/// <summary>
		/// Retrieves an <see cref="AttachedDisplay"/> object for the display where the specified rectangle is located.
		/// </summary>
		/// <param name="rect">Rectangle to search in</param>
		/// <returns>The display matching the specified rectangle.</returns>
		/// <exception cref="ArgumentException">
		/// The specified rectangle is not entirely contained inside an attached display.
		/// </exception>
		public static AttachedDisplay FromRect(Rectangle rect)
		{
			AttachedDisplay foundDisplay = Inner_FromRect(rect);
			if (foundDisplay != null)
				return foundDisplay;
			throw new ArgumentException("Rectangle not entirely contained in an attached display.", "rect");
		}

		private static AttachedDisplay Inner_FromRect(Rectangle rect)
		{
			foreach (AttachedDisplay display in AllAttachedDisplays)
			{
				// Returns the first display fully containing the rectangle. Partial overlap does
				// not count here.
				if (display.Area.Contains(rect))
					return display;
			}
			return null;
		}


		/// <summary>
		/// Retrieves an <see cref="AttachedDisplay"/> object for the display where the specified rectangle is located.
		/// </summary>
		/// <param name="rect">Rectangle to search in</param>
		/// <returns>The display matching the specified rectangle.  If no attached display is found to match, the display with the greatest overlap/inclusion is returned,
		/// followed by one nearest to the rectangle.</returns>
		/// <exception cref="ArgumentException">
		/// No attached displays exist.
		/// </exception>
		public static AttachedDisplay FromRectNearest(Rectangle rect)
		{
			AttachedDisplay foundDisplay = Inner_FromRect(rect);
			if (foundDisplay != null)
				return foundDisplay;

			//Determine from display rectangle with greatest overlap...
			Rectangle intersectRect = Rectangle.Empty;
			foreach (AttachedDisplay display in AllAttachedDisplays)
			{	
				Rectangle currentIntersectRect  = Rectangle.Intersect(display.Area, rect);
				// Overlap is compared by area, and the first display wins a tie. Widths and
				// heights are multiplied as int, which can overflow for very large rectangles.
				if(currentIntersectRect.Width * currentIntersectRect.Height > intersectRect.Width * intersectRect.Height) 
				{
					intersectRect = currentIntersectRect;
					foundDisplay = display;
				}
			}
			// An empty intersection means no display overlaps, so selection falls through to the
			// nearest edge distance.
			if(intersectRect != Rectangle.Empty)
				return foundDisplay;

			//If no display has overlap, choose one nearest to the this rectangle...
			foundDisplay = null;
			int min_distance = int.MaxValue;
			foreach (AttachedDisplay attachedDisplay in AttachedDisplay.AllAttachedDisplays)
			{
				int distance = DistanceAlgos.RectToRectDistance(attachedDisplay.Area, rect);
				if (distance < min_distance)
				{
					min_distance = distance;
					foundDisplay = attachedDisplay;
				}
			}
			return foundDisplay;
		}

		/// <summary>
		/// Display object constructor.
		/// </summary>
		/// <param name="name">Display name.</param>
		/// <exception cref="ArgumentException">
		/// The <paramref name="name"/> parameter does not represent a display attached to the desktop.
		/// </exception>
		protected AttachedDisplay(string name) : base(name)
		{
			// The base constructor has already thrown for an unknown name, so this only rejects
			// known but detached displays.
			if (!AttachedToDesktop)
				throw new ArgumentException("Does not represent a display attached to the desktop", "name");
		}

		/// <summary>
		/// Determines whether the display is supplied by Matrox and supports the
		/// PowerDesk escapes.
		/// </summary>
		public bool PowerDeskCompatible
		{ 
			get
			{
				try
				{
					QueryVersion queryVersion = new QueryVersion(mName);
					return queryVersion.Supported;
				} 
				catch (Exception) 
				{
					return false;
				}
			}
		}
        
		/// <summary>
		/// Gets or sets whether this is the primary display.
		/// </summary>
		/// <exception cref="ApplicationException">
		/// Cannot set the display to secondary.
		/// </exception>
		public bool Primary
		{
			get
			{
				return ((ThisDisplayDeviceData.StateFlags & Win32.DISPLAY_DEVICE_PRIMARY_DEVICE) == Win32.DISPLAY_DEVICE_PRIMARY_DEVICE);
			}
			set
			{
				// Windows has no call to demote a display. A new primary has to be chosen instead.
				if (!value)
					throw new ApplicationException("Setting Primary to false is not allowed.  Set the new Primary display to true on the intended display instead.");

				// The primary sits at the origin: the current mode is saved there with
				// CDS_SET_PRIMARY, every other attached display is saved moved by the same offset,
				// and the reset applies them together.
				Win32.DEVMODE devMode = this.Win32DevMode;
				Point offset = new Point(devMode.u.dmPosition.x, devMode.u.dmPosition.y);
				devMode.u.dmPosition.x = 0;
				devMode.u.dmPosition.y = 0;
				devMode.dmFields |= Win32.DM_POSITION;
				if (Win32.ChangeDisplaySettingsEx(this.Name, ref devMode, IntPtr.Zero, Win32.CDS_SET_PRIMARY | Win32.CDS_UPDATEREGISTRY | Win32.CDS_NORESET, 0) != Win32.DISP_CHANGE_SUCCESSFUL)
					throw new ApplicationException("Unable to set display as primary");
				foreach (AttachedDisplay display in AllAttachedDisplays)
				{
					if (display.Name != this.Name)
					{
						Win32.DEVMODE moved = new Win32.DEVMODE();
						moved.dmSize = (short) Marshal.SizeOf(moved);
						moved.dmFields = Win32.DM_POSITION;
						moved.u.dmPosition.x = display.Area.X - offset.X;
						moved.u.dmPosition.y = display.Area.Y - offset.Y;
						Win32.ChangeDisplaySettingsEx(display.Name, ref moved, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY | Win32.CDS_NORESET, 0);
					}
				}
				Win32Ex.ResetAllDisplaySettings();
			}
		}

		/// <summary>
		/// Determines whether the display has the capability to work in DirectX full screen mode.
		/// This has nothing to do with TV Overlays.
		/// </summary>
		public bool DirectXFullScreen
		{
			get	
			{
				DriverInfo info = new DriverInfo(this.mName);
				return ((int)(info.Properties & DriverInfoProperties.FullScreen) != 0);
			}
		}

		/// <summary>
		/// Retrieves the Win32 DEVMODE structure corresponding to this display.
		/// This is the one that describes our current mode.
		/// </summary>
		protected Win32.DEVMODE Win32DevMode
		{
			get
			{
				Win32.DEVMODE win32DevMode = new Win32.DEVMODE();
				win32DevMode.dmSize = (short) Marshal.SizeOf(win32DevMode);
				// ENUM_CURRENT_SETTINGS gives the live mode. Position and size here are what Area
				// and Mode are built from.
				if (!Win32.EnumDisplaySettings(this.Name, Win32.ENUM_CURRENT_SETTINGS, ref win32DevMode))
					throw new ApplicationException("Unable to retrieve Win32DevMode");
				return win32DevMode;
			}
		}

		/// <summary>
		/// Retrieves an <see cref="Adapter"/> object corresponding to this display.
		/// </summary>
		public AttachedAdapter AttachedAdapter
		{
			get { return AttachedAdapter.FromDisplay(this); }
		}

		/// <summary>
		/// Retrieves a list of separately-controllable outputs.
		/// </summary>
		public AttachedOutput[] AttachedOutputs
		{
			get 
			{
				ArrayList outputs = new ArrayList();
				EnumDisplayOutputs enumOutputs = new EnumDisplayOutputs(this.Name);
				while (enumOutputs.IndexValid == true)
				{
					outputs.Add(AttachedOutput.FromAdapter(this.AttachedAdapter, enumOutputs.OutputIndex));
					enumOutputs.EnumIndex++;
				}
				return (AttachedOutput[])outputs.ToArray(typeof(AttachedOutput));
			}
		}

		/// <summary>
		/// Retrieves the geometry of this display as a <see cref="System.Drawing.Rectangle"/>.
		/// </summary>
		public Rectangle Area
		{
			get 
			{
				Win32.DEVMODE win32DevMode = Win32DevMode; 
				// Example: position (1024, 0) at 1280 x 1024 gives the rectangle from (1024, 0) to
				// (2304, 1024).
				return Rectangle.FromLTRB(win32DevMode.u.dmPosition.x, win32DevMode.u.dmPosition.y,
					win32DevMode.u.dmPosition.x + win32DevMode.dmPelsWidth, win32DevMode.u.dmPosition.y + win32DevMode.dmPelsHeight);
			}
		}

		/// <summary>
		/// Retrieves the work area of this display as a <see cref="System.Drawing.Rectangle"/>.
		/// </summary>
		public Rectangle WorkArea
		{
			get
			{
				Win32.RECT screenRect = new Win32.RECT();
				screenRect.left = Area.Left;
				screenRect.top = Area.Top;
				screenRect.right = Area.Right;
				screenRect.bottom = Area.Bottom;

				Win32.MONITORINFO monitorInfo = new Win32.MONITORINFO();
				monitorInfo.cbSize = Marshal.SizeOf(monitorInfo);

				// The monitor is found from this display's rectangle, and flag 0 returns a null
				// handle if nothing intersects it. Area is read four times, which enumerates
				// settings four times.
				IntPtr monitorHandle = Win32.MonitorFromRect(ref screenRect, 0);
				if (!Win32.GetMonitorInfo(monitorHandle, ref monitorInfo))
					throw new ApplicationException("Unable to retrieve work area");

				return Rectangle.FromLTRB(monitorInfo.rcWork.left, monitorInfo.rcWork.top, monitorInfo.rcWork.right, monitorInfo.rcWork.bottom);
			}
		}

		/// <summary>
		/// Retrieves the active mode for display.
		/// Ex: If the current resolution is 800x600, the user preference is 16bits/24fps,
		///	and the user refresh rate is 60Hz, the method will return a Mode object
		///	with Size = { 0,0,800,600}, PixelDeph = 16, Frequency = 60.
		/// </summary>
		public Mode Mode
		{
			get 
			{
				Mode mode = new Mode();
				Win32.DEVMODE win32DevMode = Win32DevMode;
				// Area is read separately after Win32DevMode, so a mode change between the two
				// reads could mix values.
				mode.Size = Area.Size;
				mode.PixelDepth = win32DevMode.dmBitsPerPel;
				mode.Frequency = win32DevMode.dmDisplayFrequency;
				return mode;
			}
		}

		/// <summary>
		/// Retrieves all available modes for display.
		/// The Mode class can be used with ModeChange class to setup the desktop objects that represent
		/// the virtual desktop.
		/// Ex: The method will return a Mode object 
		///	with Size = { 0,0,800,600}, PixelDeph = 16, Frequency = 60.
		/// </summary>
		public Mode[] AvailableModes
		{
			get 
			{
				ArrayList modes = new ArrayList();
				Win32.DEVMODE win32DevMode = new Win32.DEVMODE();
				win32DevMode.dmSize = (short)Marshal.SizeOf(win32DevMode);
				int modeNum = 0;
				// Modes are listed in driver order and may repeat. EnumDisplaySettings filters out
				// modes the monitor reports it cannot show.
				while (Win32.EnumDisplaySettings(this.Name, modeNum, ref win32DevMode))
				{
					Size size = new Size();
					size.Height = win32DevMode.dmPelsHeight;
					size.Width = win32DevMode.dmPelsWidth;
					Mode mode = new Mode();
					mode.Size = size;
					mode.PixelDepth = win32DevMode.dmBitsPerPel;
					mode.Frequency = win32DevMode.dmDisplayFrequency;
					modes.Add(mode);
					modeNum++;
				}
				
				Mode[] availableModes = new Mode[modes.Count];
				for(int i = 0; i < modes.Count; ++i)
					availableModes[i] = (Mode)modes[i];
				return availableModes;
			}
		}

		/// <summary>
		/// Retrieves all available modes for display.
		/// Ex: The method will return a Mode object 
		///	with Size = { 0,0,800,600}, PixelDeph = 16, Frequency = 60.
		/// </summary>
		public Mode[] AvailableRawModes
		{
			get 
			{
				ArrayList modes = new ArrayList();
				Win32.DEVMODE win32DevMode = new Win32.DEVMODE();
				win32DevMode.dmSize = (short)Marshal.SizeOf(win32DevMode);
				int modeNum = 0;
				// EDS_RAWMODE also lists modes the monitor may not support.
				while (Win32.EnumDisplaySettingsEx(this.Name, modeNum, ref win32DevMode, Win32.EDS_RAWMODE))
				{
					Size size = new Size();
					size.Height = win32DevMode.dmPelsHeight;
					size.Width = win32DevMode.dmPelsWidth;
					Mode mode = new Mode();
					mode.Size = size;
					mode.PixelDepth = win32DevMode.dmBitsPerPel;
					mode.Frequency = win32DevMode.dmDisplayFrequency;
					modes.Add(mode);
					modeNum++;
				}
				
				Mode[] availableRawModes = new Mode[modes.Count];
				for(int i = 0; i < modes.Count; ++i)
					availableRawModes[i] = (Mode)modes[i];
				return availableRawModes;
			}
		}

		/// <summary>
		/// Tests whether a display can be changed to the specified mode.
		/// The method tests the mode but does not actually applies it to the display, so no modifications
		/// to the current desktop object will occur.
		/// </summary>
		/// <param name="mode">Mode to test.</param>
		/// <returns>true if the mode is valid; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException">
		/// The mode parameter is <b>null</b>.</exception>
		public bool TestMode(ModeChange mode)
		{
			if (mode == null)
				throw new ArgumentNullException("mode");
			// Starts from the current mode with all field flags cleared, so only the requested
			// parts are tested. CDS_TEST validates without applying.
			Win32.DEVMODE newDevMode = this.Win32DevMode;
			newDevMode.dmSize = (short) Marshal.SizeOf(newDevMode);
			newDevMode.dmFields = 0;
			if (mode.SizeSpecified)
			{
				newDevMode.dmPelsHeight = mode.Size.Height;
				newDevMode.dmPelsWidth = mode.Size.Width;
				newDevMode.dmFields |= Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT; 
			}
			if (mode.PixelDepthSpecified)
			{
				newDevMode.dmBitsPerPel = mode.PixelDepth;
				newDevMode.dmFields |= Win32.DM_BITSPERPEL;
			}
			if (mode.FrequencySpecified)
			{
				newDevMode.dmDisplayFrequency = mode.Frequency;
				newDevMode.dmFields |= Win32.DM_DISPLAYFREQUENCY;
			}
			return Win32.ChangeDisplaySettingsEx(this.Name, ref newDevMode, IntPtr.Zero, Win32.CDS_TEST, 0) == Win32.DISP_CHANGE_SUCCESSFUL; 
		}
		    
		/// <summary>
		/// Change this display to the specified mode.
		/// Ex: The display resolution changes to 1280x1024 with 24bits/60Hz.
		/// </summary>
		/// <param name="mode">Mode to change to.</param>
		/// <returns>true if the mode is valid; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException">
		/// The mode parameter is <b>null</b>.</exception>
		public bool ChangeMode(ModeChange mode)
		{
			if (mode == null)
				throw new ArgumentNullException("mode");
			Win32.DEVMODE newDevMode = this.Win32DevMode;
			// Unrequested values stay at the current mode but are not flagged, so the driver
			// ignores them.
			newDevMode.dmFields = 0;
			if (mode.SizeSpecified) 
			{
				newDevMode.dmPelsHeight = mode.Size.Height;
				newDevMode.dmPelsWidth = mode.Size.Width;
				newDevMode.dmFields |= Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT; 
			}
			if (mode.PixelDepthSpecified) 
			{
				newDevMode.dmBitsPerPel = mode.PixelDepth;
				newDevMode.dmFields |= Win32.DM_BITSPERPEL;
			}
			if (mode.FrequencySpecified) 
			{
				newDevMode.dmDisplayFrequency = mode.Frequency;
				newDevMode.dmFields |= Win32.DM_DISPLAYFREQUENCY;
			}

			bool returnValue = false;
			returnValue = (Win32.ChangeDisplaySettingsEx(this.Name, ref newDevMode, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY, 0) == Win32.DISP_CHANGE_SUCCESSFUL);
			// Primary is read after the change, so the check reflects the state after the first
			// call. The second call's result replaces the first.
			if (!Primary) 
			{
				// For some reason, calling ChangeDisplaySettingsEx() on a non-primary 
				// display updates its mode, but restores the resolution of the primary device to its default.
				// Calling ChangeDisplaySettingsEx() a second time fixes the problem and prevents 
				// the primary device from changing.
				returnValue = (Win32.ChangeDisplaySettingsEx(this.Name, ref newDevMode, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY, 0) == Win32.DISP_CHANGE_SUCCESSFUL);
			}
			return returnValue;
		}
		    
		/// <summary>
		/// Same as ChangeMode(), but forces the mode change even if the settings match the current ones.
		/// Use Carefully...
		/// </summary>
		/// <param name="mode">Mode to change to.</param>
		/// <returns>true if the mode is valid; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException">
		/// The mode parameter is <b>null</b>.</exception>
		public bool ForceChangeMode(ModeChange mode)
		{
			if (mode == null)
				throw new ArgumentNullException("mode");
			Win32.DEVMODE newDevMode = this.Win32DevMode;
			newDevMode.dmFields = 0;
			if (mode.SizeSpecified) 
			{
				newDevMode.dmPelsHeight = mode.Size.Height;
				newDevMode.dmPelsWidth = mode.Size.Width;
				newDevMode.dmFields |= Win32.DM_PELSWIDTH | Win32.DM_PELSHEIGHT; 
			}
			if (mode.PixelDepthSpecified) 
			{
				newDevMode.dmBitsPerPel = mode.PixelDepth;
				newDevMode.dmFields |= Win32.DM_BITSPERPEL;
			}
			if (mode.FrequencySpecified) 
			{
				newDevMode.dmDisplayFrequency = mode.Frequency;
				newDevMode.dmFields |= Win32.DM_DISPLAYFREQUENCY;
			}
			
	 
			bool returnValue = false;
			// CDS_RESET makes Windows apply the mode even when it equals the current one.
			returnValue = (Win32.ChangeDisplaySettingsEx(this.Name, ref newDevMode, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY |  Win32.CDS_RESET, 0) == Win32.DISP_CHANGE_SUCCESSFUL);
			if (!Primary) 
			{
				// For some reason, calling ChangeDisplaySettingsEx() on a non-primary 
				// display updates its mode, but restores the resolution of the primary device to its default.
				// Calling ChangeDisplaySettingsEx() a second time fixes the problem and prevents 
				// the primary device from changing.
				returnValue = (Win32.ChangeDisplaySettingsEx(this.Name, ref newDevMode, IntPtr.Zero, Win32.CDS_UPDATEREGISTRY |  Win32.CDS_RESET, 0) == Win32.DISP_CHANGE_SUCCESSFUL);
			}
			return returnValue;
		}
	}
}
