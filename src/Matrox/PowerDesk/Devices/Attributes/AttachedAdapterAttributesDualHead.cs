/*
 * Wraps an AttachedAdapterAttributes object for a dual-head adapter and forwards most properties
 * and static queries to it unchanged. It adds desktop-mode handling on top. SupportedDesktopMode
 * and the SelectedDesktopMode getter query the driver's display setups through the adapter's
 * SafeDisplay name, then classify each setup into Single, MultiDisplay, Merge2 or Merge3 by its
 * layout count, layout width and height, and output sequence. The setter builds the matching setup
 * and hands it to the wrapped object. As an IApplicable, the class exposes no state applier and
 * offers the wrapped attributes as its only attributes applier, so every change, desktop mode
 * included, is committed through that object.
 */
using System;
using System.Collections;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Devices.Attributes
{
	public class AttachedAdapterAttributesDualHead : IApplicable
	{
		#region Private members
		/// <summary>
		/// Assigned once in the constructor; every forwarded property and the IApplicable applier
		/// list go through this single instance.
		/// </summary>
		private AttachedAdapterAttributes attributes;
		#endregion

		#region Static members
		/// <summary>
		/// Each static helper delegates straight to AttachedAdapterAttributes; there is no
		/// per-adapter IsSupported overload here.
		/// </summary>
		public static bool IsSupported(AttachedAdapterAttributeID id)
		{
			return AttachedAdapterAttributes.IsSupported(id);
		}
		public static bool IsAdjustable(AttachedAdapterAttributeID id)
		{
			return AttachedAdapterAttributes.IsAdjustable(id);
		}
		public static bool IsAdjustable(AttachedAdapter adapter, AttachedAdapterAttributeID id)
		{
			return AttachedAdapterAttributes.IsAdjustable(adapter, id);
		}
		public static AttachedAdapterAttributesDualHead FromAttachedAdapter(AttachedAdapter adapter)
		{
			return new AttachedAdapterAttributesDualHead(adapter);
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Private, so instances come only from FromAttachedAdapter; null handling is left to
		/// AttachedAdapterAttributes.FromAttachedAdapter.
		/// </summary>
		private AttachedAdapterAttributesDualHead(AttachedAdapter adapter)
		{
			attributes = AttachedAdapterAttributes.FromAttachedAdapter(adapter);
		}
		#endregion
		
		#region Public properties

		public AttachedAdapter AttachedAdapter
		{
			get
			{
				return attributes.AttachedAdapter;
			}
		}
		public AttachedAdapterAttributes AttachedAdapterAttributes
		{
			get
			{
				return attributes;
			}
		}
		/// <summary>
		/// Pure pass-throughs: reading or writing these properties has exactly the effect of the
		/// same member on the wrapped attributes.
		/// </summary>
		public AttachedAdapterAttributeID[] Supported
		{
			get
			{
				return attributes.Supported;
			}
		}
		public AttachedAdapterAttributeID[] Adjustables
		{
			get
			{
				return attributes.Adjustables;
			}
		}
		public Boolean BusMastering
		{
			get
			{
				return attributes.BusMastering;
			}
			set
			{
				attributes.BusMastering = value;
			}
		}
		public AGPSpeed[] SupportedAGPSpeeds
		{
			get
			{
				return attributes.SupportedAGPSpeeds;
			}
		}
		public AGPSpeed AGPSpeed
		{
			get
			{
				return attributes.AGPSpeed;
			}
			set
			{
				attributes.AGPSpeed = value;
			}
		}
		/// <summary>
		/// Issues a new driver query on every read and builds the list from scratch.
		/// </summary>
		public DesktopMode[] SupportedDesktopMode
		{
			get
			{
				AttachedAdapterAttributeID[] IDs = {AttachedAdapterAttributeID.DisplaySetup};
				// The DisplaySetup query is addressed by the adapter's SafeDisplay name, not by
				// anything held in this wrapper.
				GetAdapterAttributes cmd = new GetAdapterAttributes(attributes.AttachedAdapter.SafeDisplay.Name, IDs);
				ArrayList modes = new ArrayList();
				// One flag per mode, so each mode appears at most once even when the driver lists
				// several matching setups. For example, both output orders of a two-layout setup
				// map to a single MultiDisplay entry.
				bool singleAdded = false;
				bool multidisplayAdded = false;
				bool merge2Added = false;
				bool merge3Added = false;
			
				// Modes appear in the order their first matching setup occurs in the driver's
				// list. A setup that fits none of the patterns below is skipped.
				foreach (DisplaySetup supportedSetup in cmd.SupportedDisplaySetups)
				{
					// Single pattern: one 1x1 layout that shows output 0, with the three remaining
					// sequence slots holding 255.
					if (supportedSetup.iNumLayouts == 1 &&
						supportedSetup.oLayouts[0].iWidth == 1 &&
						supportedSetup.oLayouts[0].iHeight == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[0] == 0 &&
						supportedSetup.oLayouts[0].aiOutputSequence[1] == 255 &&
						supportedSetup.oLayouts[0].aiOutputSequence[2] == 255 &&
						supportedSetup.oLayouts[0].aiOutputSequence[3] == 255)
					{
						if (!singleAdded)
						{
							modes.Add(DesktopMode.Single);
							singleAdded = true;
						}
					}
					else if (supportedSetup.iNumLayouts == 2 &&
						supportedSetup.oLayouts[0].iWidth == 1 &&
						supportedSetup.oLayouts[0].iHeight == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[0] == 0 &&
						supportedSetup.oLayouts[0].aiOutputSequence[1] == 255 &&
						supportedSetup.oLayouts[0].aiOutputSequence[2] == 255 &&
						supportedSetup.oLayouts[0].aiOutputSequence[3] == 255 &&
						supportedSetup.oLayouts[1].iWidth == 1 &&
						supportedSetup.oLayouts[1].iHeight == 1 &&
						supportedSetup.oLayouts[1].aiOutputSequence[0] == 1 &&
						supportedSetup.oLayouts[1].aiOutputSequence[1] == 255 &&
						supportedSetup.oLayouts[1].aiOutputSequence[2] == 255 &&
						supportedSetup.oLayouts[1].aiOutputSequence[3] == 255)
					{
						// First MultiDisplay pattern: two 1x1 layouts, the first showing output 0
						// and the second output 1.
						if (!multidisplayAdded)
						{
							multidisplayAdded = true;
							modes.Add(DesktopMode.MultiDisplay);
						}
					}
					else if (supportedSetup.iNumLayouts == 2 &&
						supportedSetup.oLayouts[0].iWidth == 1 &&
						supportedSetup.oLayouts[0].iHeight == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[0] == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[1] == 255 &&
						supportedSetup.oLayouts[0].aiOutputSequence[2] == 255 &&
						supportedSetup.oLayouts[0].aiOutputSequence[3] == 255 &&
						supportedSetup.oLayouts[1].iWidth == 1 &&
						supportedSetup.oLayouts[1].iHeight == 1 &&
						supportedSetup.oLayouts[1].aiOutputSequence[0] == 0 &&
						supportedSetup.oLayouts[1].aiOutputSequence[1] == 255 &&
						supportedSetup.oLayouts[1].aiOutputSequence[2] == 255 &&
						supportedSetup.oLayouts[1].aiOutputSequence[3] == 255)
					{
						// The mirrored order (output 1 in the first layout, output 0 in the
						// second) is also MultiDisplay; the shared flag stops a second entry.
						if (!multidisplayAdded)
						{
							multidisplayAdded = true;
							modes.Add(DesktopMode.MultiDisplay);
						}
					}
					else if (supportedSetup.iNumLayouts == 1 &&
						supportedSetup.oLayouts[0].iWidth == 2 &&
						supportedSetup.oLayouts[0].iHeight == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[0] == 0 &&
						supportedSetup.oLayouts[0].aiOutputSequence[1] == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[2] == 255 &&
						supportedSetup.oLayouts[0].aiOutputSequence[3] == 255)
					{
						// Merge2 pattern: one layout two wide and one high, with sequence 0, 1,
						// 255, 255.
						if (!merge2Added)
						{
							merge2Added = true;
							modes.Add(DesktopMode.Merge2);
						}
					}
					else if (supportedSetup.iNumLayouts == 1 &&
						supportedSetup.oLayouts[0].iWidth == 3 &&
						supportedSetup.oLayouts[0].iHeight == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[0] == 2 &&
						supportedSetup.oLayouts[0].aiOutputSequence[1] == 0 &&
						supportedSetup.oLayouts[0].aiOutputSequence[2] == 1 &&
						supportedSetup.oLayouts[0].aiOutputSequence[3] == 255 && !merge3Added)
					{
						// Merge3 pattern: one layout three wide and one high, with sequence 2, 0,
						// 1, 255. The duplicate check sits inside the condition here, so a repeat
						// simply matches no branch and is ignored.
						merge3Added = true;
						modes.Add(DesktopMode.Merge3);
					}
				}
				// Returns an empty array when no setup matched any pattern.
				return (DesktopMode[]) modes.ToArray(typeof(DesktopMode));				
			}
		}

		public DesktopMode SelectedDesktopMode
		{
			get
			{
				AttachedAdapterAttributeID[] IDs = {AttachedAdapterAttributeID.DisplaySetup};
				GetAdapterAttributes cmd = new GetAdapterAttributes(attributes.AttachedAdapter.SafeDisplay.Name, IDs);
				// Starting value: a selected setup that matches none of the patterns below is
				// reported as Single, not as an error.
				DesktopMode mode = DesktopMode.Single;
				if (cmd.SelectedDisplaySetup.iNumLayouts == 1 &&
					cmd.SelectedDisplaySetup.oLayouts[0].iWidth == 1 &&
					cmd.SelectedDisplaySetup.oLayouts[0].iHeight == 1 &&
					cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[0] == 0 &&
					cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[1] == 255 &&
					cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[2] == 255 &&
					cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[3] == 255)
				{
					mode = DesktopMode.Single;
				}
				else if (cmd.SelectedDisplaySetup.iNumLayouts == 2 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iWidth == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iHeight == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[0] == 0 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[1] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[2] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[3] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].iWidth == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].iHeight == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[0] == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[1] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[2] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[3] == 255)
				{
					mode = DesktopMode.MultiDisplay;
				}
				else if (cmd.SelectedDisplaySetup.iNumLayouts == 2 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iWidth == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iHeight == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[0] == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[1] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[2] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[3] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].iWidth == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].iHeight == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[0] == 0 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[1] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[2] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[1].aiOutputSequence[3] == 255)
				{
					// A selection in the mirrored order also reads back as MultiDisplay. The
					// setter, however, always writes output 0 first, so setting the value it just
					// read can change the stored order from 1, 0 to 0, 1.
					mode = DesktopMode.MultiDisplay;
				}
				else if (cmd.SelectedDisplaySetup.iNumLayouts == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iWidth == 2 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iHeight == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[0] == 0 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[1] == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[2] == 255 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[3] == 255)
				{
					mode = DesktopMode.Merge2;
				}
				else if (cmd.SelectedDisplaySetup.iNumLayouts == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iWidth == 3 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].iHeight == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[0] == 2 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[1] == 0 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[2] == 1 &&
						 cmd.SelectedDisplaySetup.oLayouts[0].aiOutputSequence[3] == 255)
				{
					mode = DesktopMode.Merge3;
				}
				return mode;
			}
			set
			{
				// Fills only the layouts that the chosen mode uses, with the same patterns the
				// getter recognises. Setting a mode and then reading it back gives the same mode.
				DisplaySetup setup = new DisplaySetup();
				switch (value)
				{
					case DesktopMode.Single:
						setup.iNumLayouts = 1;
						setup.oLayouts[0].iWidth = 1;
						setup.oLayouts[0].iHeight = 1;
						setup.oLayouts[0].aiOutputSequence[0] = 0;
						setup.oLayouts[0].aiOutputSequence[1] = 255;
						setup.oLayouts[0].aiOutputSequence[2] = 255;
						setup.oLayouts[0].aiOutputSequence[3] = 255;
						break;
					case DesktopMode.Merge2:
						setup.iNumLayouts = 1;
						setup.oLayouts[0].iWidth = 2;
						setup.oLayouts[0].iHeight = 1;
						setup.oLayouts[0].aiOutputSequence[0] = 0;
						setup.oLayouts[0].aiOutputSequence[1] = 1;
						setup.oLayouts[0].aiOutputSequence[2] = 255;
						setup.oLayouts[0].aiOutputSequence[3] = 255;
						break;
					case DesktopMode.Merge3:
						setup.iNumLayouts = 1;
						setup.oLayouts[0].iWidth = 3;
						setup.oLayouts[0].iHeight = 1;
						setup.oLayouts[0].aiOutputSequence[0] = 2;
						setup.oLayouts[0].aiOutputSequence[1] = 0;
						setup.oLayouts[0].aiOutputSequence[2] = 1;
						setup.oLayouts[0].aiOutputSequence[3] = 255;
						break;
					case DesktopMode.MultiDisplay:
						setup.iNumLayouts = 2;
						setup.oLayouts[0].iWidth = 1;
						setup.oLayouts[0].iHeight = 1;
						setup.oLayouts[0].aiOutputSequence[0] = 0;
						setup.oLayouts[0].aiOutputSequence[1] = 255;
						setup.oLayouts[0].aiOutputSequence[2] = 255;
						setup.oLayouts[0].aiOutputSequence[3] = 255;
						setup.oLayouts[1].iWidth = 1;
						setup.oLayouts[1].iHeight = 1;
						setup.oLayouts[1].aiOutputSequence[0] = 1;
						setup.oLayouts[1].aiOutputSequence[1] = 255;
						setup.oLayouts[1].aiOutputSequence[2] = 255;
						setup.oLayouts[1].aiOutputSequence[3] = 255;
						break;
					default:
						// Any other enum value throws before anything is passed to the wrapped
						// attributes.
						throw new ArgumentOutOfRangeException();
				}
				// Hands the setup to the wrapped attributes; this class sends nothing to the
				// driver itself.
				attributes.SelectedDisplaySetup = setup;
			}
		}
		
		public Boolean Registration
		{
			get
			{
				return attributes.Registration;
			}
			set
			{
				attributes.Registration = value;
			}
		}
		public DX10BitsFrameBuffer DX10BitsFrameBuffer
		{
			get
			{
				return attributes.DX10BitsFrameBuffer;
			}
			set
			{
				attributes.DX10BitsFrameBuffer = value;
			}
		}
		/// <summary>
		/// The Default* properties are read-only and forward to the wrapped attributes' defaults.
		/// </summary>
		public DX10BitsFrameBuffer DefaultDX10BitsFrameBuffer
		{
			get
			{
				return attributes.DefaultDX10BitsFrameBuffer;
			}
		}
		public DXFullScreenAntiAliasing DXFullScreenAntiAliasing
		{
			get
			{
				return attributes.DXFullScreenAntiAliasing;
			}
			set
			{
				attributes.DXFullScreenAntiAliasing = value;
			}
		}
		public DXFullScreenAntiAliasing DefaultDXFullScreenAntiAliasing
		{
			get
			{
				return attributes.DefaultDXFullScreenAntiAliasing;
			}
		}
		public DXTextureFiltering DXTextureFiltering
		{
			get
			{
				return attributes.DXTextureFiltering;
			}
			set
			{
				attributes.DXTextureFiltering = value;
			}
		}
		public DXTextureFiltering DefaultDXTextureFiltering
		{
			get
			{
				return attributes.DefaultDXTextureFiltering;
			}
		}
		public DXFlipOnVBlank DXFlipOnVBlank
		{
			get
			{
				return attributes.DXFlipOnVBlank;
			}
			set
			{
				attributes.DXFlipOnVBlank = value;
			}
		}
		public DXFlipOnVBlank DefaultDXFlipOnVBlank
		{
			get
			{
				return attributes.DefaultDXFlipOnVBlank;
			}
		}
		public DXPolygonOffsetMethod DXPolygonOffsetMethod
		{
			get
			{
				return attributes.DXPolygonOffsetMethod;
			}
			set
			{
				attributes.DXPolygonOffsetMethod = value;
			}
		}
		public DXPolygonOffsetMethod DefaultDXPolygonOffsetMethod
		{
			get
			{
				return attributes.DefaultDXPolygonOffsetMethod;
			}
		}
		public Desktop10bits Desktop10bits
		{
			get
			{
				return attributes.Desktop10bits;
			}
			set
			{
				attributes.Desktop10bits = value;
			}
		}
		public Desktop10bits DefaultDesktop10bits
		{
			get
			{
				return attributes.DefaultDesktop10bits;
			}
		}
		public DesktopLineAntiAliasing DesktopLineAntiAliasing
		{
			get
			{
				return attributes.DesktopLineAntiAliasing;
			}
			set
			{
				attributes.DesktopLineAntiAliasing = value;
			}
		}
		public DesktopLineAntiAliasing DefaultDesktopLineAntiAliasing
		{
			get
			{
				return attributes.DefaultDesktopLineAntiAliasing;
			}
		}
		public MotionCompensation MotionCompensation
		{
			get
			{
				return attributes.MotionCompensation;
			}
			set
			{
				attributes.MotionCompensation = value;
			}
		}
		public MotionCompensation DefaultMotionCompensation
		{
			get
			{
				return attributes.DefaultMotionCompensation;
			}
		}
		#endregion
		#region IApplicable Members
		/// <summary>
		/// Dual-head attributes carry no state change of their own, so callers get null here.
		/// </summary>
		IStateApplier IApplicable.StateApplier
		{
			get
			{
				return null;
			}
		}
		IAttributesApplier[] IApplicable.AttributesAppliers
		{
			get
			{
				// Returns a new one-element array on each read. The wrapped instance is the single
				// applier through which every change made via this class is tested and applied.
				return new IAttributesApplier[]{this.attributes};
			}
		}
		#endregion
	}
}
