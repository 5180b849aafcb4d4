using System;
using System.Drawing;
using Matrox.PowerDesk.Devices;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Encapsulation of a display change, as described by size, pixel depth, and frequency.
	/// </summary>
	/// <remarks>
	/// Instances of this class are used in various classes throughout the API to indicate
	/// mode changes.  They are serializable, and may be constructed explicitly using any
	/// of the constructors.
	/// </remarks>
	[Serializable]
	public class ModeChange
	{
		#region Statics

		/// <summary>
		/// Given a display and a target mode change, find a supported mode that is closest to the target.
		/// </summary>
		/// <param name="display">
		/// Display for which to find a supported mode.
		/// </param>
		/// <param name="modeChange">
		/// Reference to a modeChange to use as a target.  On exit, contains the nearest mode if a valid mode change
		/// was found.
		/// </param>
		/// <remarks>
		/// <para>
		/// Used by IDisplay implementations to find a supported mode close to a requested mode.  On exit, the given modeChange
		/// parameter will contain the mode parameters for the found mode.
		/// </para>
		/// <para>
		/// Passed-in modeChange must have Size specified since that is the only parameter used when searching for the nearest
		/// valid mode.  The Size specified will be the largest Size in the returned ModeChange, and any valid mode will be
		/// returned if none are larger than the specified mode.
		/// </para>
		/// </remarks>
		public static void FindNearestValidModeChange(IDisplay display,ref ModeChange modeChange)
		{
			//	Must specify size.
			if (!modeChange.mSizeSpecified)
			{
				// Size is the primary search key, so without it there is nothing to bound the
				// search.
				throw new ArgumentException("Specified mode parameter does not specify a size.","modeChange");
			}

			//	Create a mode-change instance locally that will be used for the comparisons.
			//	Defaults don't alter the original mode change request.
			ModeChange searchModeChange = new ModeChange(
				modeChange.Size
				,modeChange.PixelDepthSpecified?modeChange.PixelDepth:32
			);

			// The default Mode has zero size, depth and frequency, so the first fitting mode
			// always replaces it; a leftover zero is how the no-match check below detects failure.
			Mode	bestMode= new Mode();

			//	Iterate over all supported modes, searching for the nearest valid mode change
			foreach(Mode m in display.AvailableModes)
			{
				bool considerNext = false;

				// Modes wider or taller than the target are skipped, so the result never exceeds
				// the requested size in either dimension.
				if ((m.Size.Width <= searchModeChange.Size.Width && m.Size.Height <= searchModeChange.Size.Height) == false)
				{
					considerNext = true;
				}
				
				//	Attempt to minimize only the width, if this mode is smaller.
				if (!considerNext)
				{
					// Tie-breaking order is width, then height, then depth: a wider fitting mode
					// always wins, even with a lower height or depth.
					if (m.Size.Width > bestMode.Size.Width)
					{
						bestMode = m;
						considerNext = true;
					}
					else if (m.Size.Width < bestMode.Size.Width)
					{
						// A narrower mode never replaces the current best, even if its height or
						// depth is closer to the target.
						considerNext = true;
					}
				}
				
				//	Minimize best height, if possible.
				if (!considerNext)
				{
					// Reached only when the width equals the best width; for example, with a
					// target of 1024x768 and a best of 1024x600, a 1024x768 mode replaces it.
					if (m.Size.Height <= searchModeChange.Size.Height)
					{
						if (m.Size.Height > bestMode.Size.Height)
						{
							bestMode = m;
							considerNext = true;
						}
						else if (m.Size.Height < bestMode.Size.Height)
						{
							considerNext = true;
						}
					}
					else
					{
						considerNext = true;
					}
				}

				//	Minimize best pixel depth, if possible.
				if (!considerNext)
				{
					// Reached only on an equal width and height; the highest depth not above the
					// target wins, for example 16 over 8 when the target is 32.
					if (m.PixelDepth <= searchModeChange.PixelDepth)
					{
						if (m.PixelDepth > bestMode.PixelDepth)
						{
							bestMode = m;
							considerNext = true;
						}
						else if (m.PixelDepth < bestMode.PixelDepth)
						{
							considerNext = true;
						}
					}
					else
					{
						considerNext = true;
					}
				}
			}

			//	If nothing found, bail
			if (bestMode.Size.IsEmpty || bestMode.PixelDepth == 0 || bestMode.Frequency == 0)
			{
				throw new ApplicationException("Unable to find a valid mode close to the passed-in mode: " + searchModeChange);
			}
			// Only Size and PixelDepth are copied back; the caller's Frequency is left as it was,
			// so a previously set frequency may not match the chosen mode.
			modeChange.Size = bestMode.Size;
			modeChange.PixelDepth = bestMode.PixelDepth;
		}

		#endregion

		#region Construction

		/// <summary>
		/// Construct a ModeChange instance with Size field specified.
		/// </summary>
		/// <param name="Size">
		/// A System.Drawing.Size instance that specifies the width and height of a display mode.
		/// </param>
		/// <remarks>
		/// Size field is specified, so SizeSpecified property will return true with the
		/// use of this constructor.
		/// </remarks>
		public ModeChange(Size size)
		{
			mSize = size;
			mSizeSpecified = true;
		}

		/// <summary>
		/// Construct a ModeChange instance with Size and PixelDepth fields specified.
		/// </summary>
		/// <param name="Size">
		/// A System.Drawing.Size instance that specifies the width and height of a display mode.
		/// </param>
		/// <param name="PixelDepth">
		/// The number of viewable color bits per pixel.  This value does not include mixing/packing
		/// bits and bits that are effectively unused by lesser display adapters.  Throughout the API,
		/// 8, 16, 24, and 32-bit pixel depths are supported.  8 specifies 256 colors/shades, 16 specifies
		/// 65,536 colors/shades, and both 24 and 32-bit pixel depths specify 16,777,216 colors/shades (which
		/// is higher than most humans can RealityCheck for consistency).  Usually, faster display adapters
		/// support 32-bit memory accesses, thus 24-bit pixel depth is inefficient.  To quickly clear a
		/// 24-bit display, specify 32-bit pixel depth, do the clear, then reset to 24-bit depth.
		/// </param>
		/// <remarks>
		/// Size and PixelDepth fields are specified, so SizeSpecified and PixelDepthSpecified properties
		/// will return true with the use of this constructor.
		/// </remarks>
		public ModeChange(Size size,int pixelDepth)
		{
			mSize = size;
			mSizeSpecified = true;
			mPixelDepth = pixelDepth;
			// A depth of zero or less is stored but left unspecified, so Equals and ToString
			// ignore it.
			mPixelDepthSpecified = pixelDepth > 0;
		}

		/// <summary>
		/// Construct a ModeChange instance with Size, PixelDepth, and Frequency fields specified.
		/// </summary>
		/// <param name="Size">
		/// A System.Drawing.Size instance that specifies the width and height of a display mode.
		/// </param>
		/// <param name="PixelDepth">
		/// The number of viewable color bits per pixel.  This value does not include mixing/packing
		/// bits and bits that are effectively unused by lesser display adapters.  Throughout the API,
		/// 8, 16, 24, and 32-bit pixel depths are supported.  8 specifies 256 colors/shades, 16 specifies
		/// 65,536 colors/shades, and both 24 and 32-bit pixel depths specify 16,777,216 colors/shades (which
		/// is higher than most humans can RealityCheck for consistency).  Usually, faster display adapters
		/// support 32-bit memory accesses, thus 24-bit pixel depth is inefficient.  To quickly clear a
		/// 24-bit display, specify 32-bit pixel depth, do the clear, then reset to 24-bit depth.
		/// </param>
		/// <param name="Frequency">
		/// The number of vertical retraces per second.  Common frequencies are 60, 72, 75.  Especially on
		/// 15-17" monitors, a monitor may not be able to refresh fast enough to support 72 or 75Hz at high
		/// resolution, but may support such frequencies at smaller resolutions.  Similarly, 21" and larger
		/// monitors may not be able to display 60Hz at high resolutions.
		/// </param>
		/// <remarks>
		/// Size, PixelDepth, and Frequency fields are specified, so SizeSpecified, PixelDepthSpecified, and FrequencySpecified properties will return true with the use of this constructor.
		/// </remarks>
		public ModeChange(Size size,int pixelDepth,int frequency)
		{
			mSize = size;
			mSizeSpecified = true;
			mPixelDepth = pixelDepth;
			mPixelDepthSpecified = pixelDepth > 0;
			mFrequency = frequency;
			// A frequency of zero or less is stored but left unspecified, so Equals and ToString
			// ignore it.
			mFrequencySpecified = frequency > 0;
		}

		/// <summary>
		/// Construct a ModeChange instance from a Mode instance.
		/// </summary>
		/// <param name="mode">
		/// A suppored mode instance from which to construct a ModeChange.  Only specified fields will be
		/// represented in the constructed ModeChange instance.
		/// </param>
		public ModeChange(Mode mode)
		{
			// Only non-empty sizes and positive depths and frequencies are marked specified, so a
			// default Mode yields a ModeChange with nothing specified.
			if (!mode.Size.Equals(Size.Empty))
			{
				mSize = mode.Size;
				mSizeSpecified = true;
			}
			if (mode.PixelDepth > 0)
			{
				mPixelDepth = mode.PixelDepth;
				mPixelDepthSpecified = true;
			}
			if (mode.Frequency > 0)
			{
				mFrequency = mode.Frequency;
				mFrequencySpecified = true;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// (Get-Set): Get/Set the requested size of a ModeChange instance.
		/// </summary>
		/// <remarks>
		/// Set as side-effect of using certain constructors.
		/// </remarks>
		public Size Size
		{
			get
			{
				return mSize;
			}

			set
			{
				mSize = value;
				// Any assignment marks the size as specified, even Size.Empty.
				mSizeSpecified = true;
			}
		}

		/// <summary>
		/// (Gets): True if Size has been specified for this instance.
		/// </summary>
		public bool SizeSpecified
		{
			get
			{
				return mSizeSpecified;
			}
		}

		/// <summary>
		/// (Get-Set): Get/Set the requested pixel depth of a ModeChange instance.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Set as side-effect of using certain constructors.
		/// </para>
		/// <para>
		/// The number of viewable color bits per pixel.  This value does not include mixing/packing
		/// bits and bits that are effectively unused by lesser display adapters.  Throughout the API,
		/// 8, 16, 24, and 32-bit pixel depths are supported.  8 specifies 256 colors/shades, 16 specifies
		/// 65,536 colors/shades, and both 24 and 32-bit pixel depths specify 16,777,216 colors/shades (which
		/// is higher than most humans can RealityCheck for consistency).  Usually, faster display adapters
		/// support 32-bit memory accesses, thus 24-bit pixel depth is inefficient.  To quickly clear a
		/// 24-bit display, specify 32-bit pixel depth, do the clear, then reset to 24-bit depth.
		/// </para>
		/// </remarks>
		public int PixelDepth
		{
			get
			{
				return mPixelDepth;
			}

			set
			{
				mPixelDepth = value;
				// Any assignment marks the depth as specified, even zero, unlike the constructors.
				mPixelDepthSpecified = true;
			}
		}

		/// <summary>
		/// (Gets): True if PixelDepth has been specified for this instance.
		/// </summary>
		public bool PixelDepthSpecified
		{
			get
			{
				return mPixelDepthSpecified;
			}
		}

		/// <summary>
		/// (Get-Set): Get/Set the requested mode frequency of a ModeChange instance.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Set as side-effect of using certain constructors.
		/// </para>
		/// <para>
		/// The number of vertical retraces per second.  Common frequencies are 60, 72, 75.  Especially on
		/// 15-17" monitors, a monitor may not be able to refresh fast enough to support 72 or 75Hz at high
		/// resolution, but may support such frequencies at smaller resolutions.  Similarly, 21" and larger
		/// monitors may not be able to display 60Hz at high resolutions.
		/// </para>
		/// </remarks>
		public int Frequency
		{
			get
			{
				return mFrequency;
			}

			set
			{
				mFrequency = value;
				// Any assignment marks the frequency as specified, even zero, unlike the
				// constructors.
				mFrequencySpecified = true;
			}
		}

		/// <summary>
		/// (Gets): True if Frequency has been specified for this instance.
		/// </summary>
		public bool FrequencySpecified
		{
			get
			{
				return mFrequencySpecified;
			}
		}

	#endregion

		/// <summary>
		/// Describes when two mode description instances are "Equal".
		/// </summary>
		/// <param name="src">
		/// ModeChange instance against which to test.
		/// </param>
		/// <returns>
		/// True if the parameter <param>src</param> is a ModeChange instance and its description matches this ModeChange instance;
		/// otherwise false.
		/// </returns>
		/// <remarks>
		/// For ModeChange instances to be equal, each dimension (Size, PixelDepth, and Frequency) must be specified in both
		/// instances or in neither, and every specified dimension must match.  Otherwise, the match fails, and this method
		/// will return false.
		/// </remarks>
		public override bool Equals(object src)
		{
			if (src == null || !(src is ModeChange))
			{
				return false;
			}

			ModeChange rhs = (ModeChange)src;
		
			if (rhs.SizeSpecified && mSizeSpecified)
			{
				if (rhs.Size != Size)
				{
					return false;
				}
			}
			// The values are compared only when both sides specify them; otherwise a mismatch in
			// whether a value is specified alone makes the instances unequal.
			if (rhs.SizeSpecified != mSizeSpecified)
			{
				return false;
			}

			if (rhs.PixelDepthSpecified && mPixelDepthSpecified)
			{
				if (rhs.PixelDepth != PixelDepth)
				{
					return false;
				}
			}
			if (rhs.PixelDepthSpecified != mPixelDepthSpecified)
			{
				return false;
			}

			if (rhs.FrequencySpecified && mFrequencySpecified)
			{
				if (rhs.Frequency != Frequency)
				{
					return false;
				}
			}
			if (rhs.FrequencySpecified != mFrequencySpecified)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A hash value suitable for instance keying in hashtables.
		/// </summary>
		/// <returns>
		/// A hash value suitable for instance keying in hashtables.
		/// </returns>
		public override int GetHashCode()
		{
			// Unspecified values are still hashed; this stays consistent with Equals only because
			// setting a value always marks it specified and the constructors store zero or less
			// only when leaving it unspecified.
			return mSize.GetHashCode()+Frequency.GetHashCode()+PixelDepth.GetHashCode();
		}

		/// <summary>
		/// Provide a ModeChange instance serialization in string format.
		/// </summary>
		/// <returns>
		/// A ModeChange instance serialization in string format.
		/// </returns>
		public override string ToString()
		{
			string s = "";
			if (mSizeSpecified)
			{
				s += Size.ToString() + " ";
			}
			if (mPixelDepthSpecified)
			{
				s += PixelDepth + " bpp ";
			}
			if (mFrequencySpecified)
			{
				s += Frequency + " Hz";
			}
			// With nothing specified this returns an empty string; when a frequency is absent, the
			// result keeps a trailing space.
			return s;
		}

		#region Private construction, serializable members.

		private Size	mSize = Size.Empty;					//	Size portion of mode description.
		private bool	mSizeSpecified = false;				//	True when display mode change requests display size.

		private int		mPixelDepth;						//	Pixel depth portion of mode description.
		private bool	mPixelDepthSpecified = false;		//	True when display mode change requests display bit depth.

		private int		mFrequency;							//	Frequency portion of mode description.
		private bool	mFrequencySpecified = false;		//	True when display mode change requests display frequency.

		#endregion
	}
}
