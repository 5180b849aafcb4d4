/*
 * Reads and stages display-adapter attributes through driver escape commands keyed by the
 * adapter's display name. Each getter builds a new GetAdapterAttributes query for one attribute id
 * and returns a field from it, so reads don't go through the staged command. Each setter writes
 * into the single SetAdapterAttributes command made in the constructor and raises the dirty flag.
 * Nothing staged is sent until the IAttributesApplier Test or Apply runs that command. Static
 * helpers check whether an attribute id is supported or adjustable, on one adapter or across all
 * compatible adapters.
 */
using System;
using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Instances come only from FromAttachedAdapter or a subclass, because the constructor is
	/// protected. Each instance owns its own pending command, so two instances for the same adapter
	/// stage and apply their changes separately.
	/// </summary>
	public class AttachedAdapterAttributes : IAttributesApplier
	{
		// Public static methods.
    public static bool IsSupported(AttachedAdapterAttributeID id)
    {
      // Returns true at the first compatible adapter that reports the id. If no compatible
      // adapters exist, the loop never runs and the result stays false.
      bool found = false;
      foreach (AttachedAdapter adapter in AttachedAdapter.AllPowerDeskCompatibleAttachedAdapters)
      {
        // Each pass runs a fresh driver query for one adapter, so the cost grows with the number
        // of adapters.
        found = IsSupported(adapter, id);
        if (found)
          break;
      }
      return found;
    }

    /// <summary>
    /// The query is not cached, so checking several ids in a row costs one driver query per call.
    /// </summary>
    public static bool IsSupported(AttachedAdapter adapter, AttachedAdapterAttributeID id)
    {
      if (adapter == null)
        throw new ArgumentNullException("adapter");

      FindSupportedAdapterAttributes cmd = new FindSupportedAdapterAttributes(adapter.SafeDisplay.Name);

      AttachedAdapterAttributeID[] supportedAttributes = (AttachedAdapterAttributeID[]) cmd.SupportedAttributes;
      // found is overwritten on every pass and stays true only because the loop breaks at the
      // first match. Without the break, the result would reflect just the last element. An empty
      // list yields false.
      bool found = false;
      foreach (AttachedAdapterAttributeID i in supportedAttributes)
      {
        found = (i == id);
        if (found)
          break;
      }
      return found;
    }

    /// <summary>
    /// Works like the all-adapters IsSupported, but tests the adjustable list instead of the
    /// supported one.
    /// </summary>
    public static bool IsAdjustable(AttachedAdapterAttributeID id)
    {
      bool found = false;
      foreach (AttachedAdapter adapter in AttachedAdapter.AllPowerDeskCompatibleAttachedAdapters)
      {
        found = IsAdjustable(adapter, id);
        if (found)
          break;
      }
      return found;
    }

    public static bool IsAdjustable(AttachedAdapter adapter, AttachedAdapterAttributeID id)
    {
      if (adapter == null)
        throw new ArgumentNullException("adapter");

      FindAdjustableAdapterAttributes cmd = new FindAdjustableAdapterAttributes(adapter.SafeDisplay.Name);

      AttachedAdapterAttributeID[] adjustableAttributes = (AttachedAdapterAttributeID[]) cmd.AdjustableAttributes;
      bool found = false;
      // Uses the same overwrite-then-break pattern as IsSupported: the break is what keeps a match
      // from being lost to later elements.
      foreach (AttachedAdapterAttributeID i in adjustableAttributes)
      {
        found = (i == id);
        if (found)
          break;
      }
      return found;
    }

    /// <summary>
    /// The protected constructor's null check still applies, so a null adapter throws
    /// ArgumentNullException here.
    /// </summary>
    public static AttachedAdapterAttributes FromAttachedAdapter(AttachedAdapter adapter)
    {
      return new AttachedAdapterAttributes(adapter);
    }

    // Private member fields.
    private AttachedAdapter adapter;
    /// <summary>
    /// Collects every value a setter stages for this adapter. Because it is built once, successive
    /// setter calls add to one pending batch that Test and Apply later send.
    /// </summary>
    private SetAdapterAttributes cmd;
    /// <summary>
    /// Set by every setter and cleared only by Apply. Test and Reset leave it unchanged.
    /// </summary>
    private bool dirty = false;

    // Protected ctor.
		protected AttachedAdapterAttributes(AttachedAdapter adapter) 
		{
      // Rejected before SafeDisplay is dereferenced both here and in every later query that uses
      // this.adapter.
      if (adapter == null)
        throw new ArgumentNullException("adapter");

      this.adapter = adapter;
      this.cmd = new SetAdapterAttributes(adapter.SafeDisplay.Name);
		}

    // Public properties
    public AttachedAdapter AttachedAdapter
    {
      get { return adapter; }
    }

    /// <summary>
    /// Returns this instance's adapter's full list rather than a yes/no answer, and queries the
    /// driver again on each access.
    /// </summary>
    public AttachedAdapterAttributeID[] Supported
    {
      get 
      {
        FindSupportedAdapterAttributes supportedcmd = new FindSupportedAdapterAttributes(this.adapter.SafeDisplay.Name);
        return (AttachedAdapterAttributeID[]) supportedcmd.SupportedAttributes;
      }
    }

    public AttachedAdapterAttributeID[] Adjustables
    {
      get 
      {
        FindAdjustableAdapterAttributes supportedcmd = new FindAdjustableAdapterAttributes(this.adapter.SafeDisplay.Name);
        return (AttachedAdapterAttributeID[]) supportedcmd.AdjustableAttributes;
      }
    }

    public bool BusMastering
    {
      get 
      {
        // A one-element id array asks the driver for just this attribute. Every getter below
        // follows the same pattern with its own id.
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.BusMastering;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
                    	this.adapter.SafeDisplay.Name,
                    	ids);

        // The driver reports an int, and any nonzero value reads as true. The setter stages
        // exactly 1 or 0.
        return (getAttrCmd.BusMastering != 0); 
      }
      set 
      { 
        cmd.BusMastering = value ? 1 : 0; 
        dirty = true;
      }
    }

    public AGPSpeed[] SupportedAGPSpeeds
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.AGPSpeed;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        // Uses the same AGPSpeed id as the AGPSpeed getter: one query fills both the list of
        // speeds and the current speed. Here the list is cast to this namespace's AGPSpeed array.
        return (Matrox.PowerDesk.AGPSpeed[])getAttrCmd.SupportedAGPSpeeds;
      }
    }

    public AGPSpeed AGPSpeed
    {
      get
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.AGPSpeed;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (Matrox.PowerDesk.AGPSpeed) getAttrCmd.AGPSpeed;
      }
      set 
      { 
        // The enum is staged as its underlying int. The enum-typed setters below do the same.
        cmd.AGPSpeed = (int) value;
        dirty = true;
      }
    }

    public Matrox.PowerDesk.Escapes.DisplaySetup[] SupportedDisplaySetups
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DisplaySetup;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (Matrox.PowerDesk.Escapes.DisplaySetup[])getAttrCmd.SupportedDisplaySetups;
      }
    }

    public Matrox.PowerDesk.Escapes.DisplaySetup SelectedDisplaySetup
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DisplaySetup;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        // The setup object is returned as the query reports it, with no cast, since it is already
        // the escape layer's DisplaySetup type.
        return getAttrCmd.SelectedDisplaySetup;
      }
      set 
      { 
        // Rejected at staging time, so the pending command never receives a null setup.
        if (value == null)
          throw new ArgumentNullException("DisplaySetup");

        this.cmd.SelectedDisplaySetup = value;
        dirty = true;
      }
    }

    public bool Registration
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.Registration;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
        	this.adapter.SafeDisplay.Name,
        	ids);

        // The query exposes this value as Registered, while the set command stages it as Register.
        return getAttrCmd.Registered;        
      }
      set 
      { 
        cmd.Register = value;
        dirty = true;
      }
    }

    public DX10BitsFrameBuffer DX10BitsFrameBuffer
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DX10BitsFrameBuffer;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DX10BitsFrameBuffer) getAttrCmd.DX10BitsFrameBuffer;
      }
      set 
      { 
        cmd.DX10BitsFrameBuffer = (int) value;
        dirty = true;
      }
    }

    /// <summary>
    /// Read-only: it queries the same id as DX10BitsFrameBuffer but reads the driver's default
    /// field. To restore the default, assign this value to DX10BitsFrameBuffer. That stages it and
    /// marks the instance dirty like any other set. The other Default properties work the same way.
    /// </summary>
    public DX10BitsFrameBuffer DefaultDX10BitsFrameBuffer
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DX10BitsFrameBuffer;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DX10BitsFrameBuffer) getAttrCmd.DX10BitsFrameBufferDefault;
      }
    }

    public DXFullScreenAntiAliasing DXFullScreenAntiAliasing
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXFullScreenAntiAliasing;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXFullScreenAntiAliasing) getAttrCmd.DXFullScreenAntiAliasing;
      }
      set 
      { 
        cmd.DXFullScreenAntiAliasing = (int) value;
        dirty = true;
      }
    }

    /// <summary>
    /// Pairs with DXFullScreenAntiAliasing by reading the Default field from a query for the same
    /// id.
    /// </summary>
    public DXFullScreenAntiAliasing DefaultDXFullScreenAntiAliasing
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXFullScreenAntiAliasing;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXFullScreenAntiAliasing) getAttrCmd.DXFullScreenAntiAliasingDefault;
      }
    }

    public DXTextureFiltering DXTextureFiltering
    {
      get
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXTextureFiltering;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXTextureFiltering) getAttrCmd.DXTextureFiltering;
      }
      set 
      { 
        cmd.DXTextureFiltering = (int) value;
        dirty = true;
      }
    }

    /// <summary>
    /// Reads the driver default for texture filtering. Assigning it to DXTextureFiltering stages
    /// the default without applying it.
    /// </summary>
    public DXTextureFiltering DefaultDXTextureFiltering
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXTextureFiltering;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXTextureFiltering) getAttrCmd.DXTextureFilteringDefault;
      }
    }

    public DXFlipOnVBlank DXFlipOnVBlank
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXFlipOnVBlank;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXFlipOnVBlank) getAttrCmd.DXFlipOnVBlank;
      }
      set 
      { 
        cmd.DXFlipOnVBlank = (int) value;
        dirty = true;
      }
    }

    /// <summary>
    /// Default counterpart of DXFlipOnVBlank, cast from the query's int to the enum.
    /// </summary>
    public DXFlipOnVBlank DefaultDXFlipOnVBlank
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXFlipOnVBlank;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXFlipOnVBlank) getAttrCmd.DXFlipOnVBlankDefault;
      }
    }

    public DXPolygonOffsetMethod DXPolygonOffsetMethod
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXPolygonOffsetMethod;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXPolygonOffsetMethod) getAttrCmd.DXPolygonOffsetMethod;
      }
      set 
      { 
        cmd.DXPolygonOffsetMethod = (int) value;
        dirty = true;
      }
    }

    /// <summary>
    /// Default counterpart of DXPolygonOffsetMethod, read from its own fresh query.
    /// </summary>
    public DXPolygonOffsetMethod DefaultDXPolygonOffsetMethod
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DXPolygonOffsetMethod;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DXPolygonOffsetMethod) getAttrCmd.DXPolygonOffsetMethodDefault;
      }
    }

    public Desktop10bits Desktop10bits
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.Desktop10bits;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (Desktop10bits) getAttrCmd.Desktop10bits;
      }
      set 
      { 
        cmd.Desktop10bits = (int) value;
        dirty = true;
      }
    }

    /// <summary>
    /// Default counterpart of Desktop10bits. The enum value comes straight from the driver's int
    /// with no range check.
    /// </summary>
    public Desktop10bits DefaultDesktop10bits
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.Desktop10bits;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (Desktop10bits) getAttrCmd.Desktop10bitsDefault;
      }
    }

    public DesktopLineAntiAliasing DesktopLineAntiAliasing
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DesktopLineAntiAliasing;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DesktopLineAntiAliasing) getAttrCmd.DesktopLineAntiAliasing;
      }
      set 
      { 
        cmd.DesktopLineAntiAliasing = (int) value;
        dirty = true;
      }
    }

    /// <summary>
    /// Default counterpart of DesktopLineAntiAliasing, with no pending value considered.
    /// </summary>
    public DesktopLineAntiAliasing DefaultDesktopLineAntiAliasing
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DesktopLineAntiAliasing;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (DesktopLineAntiAliasing) getAttrCmd.DesktopLineAntiAliasingDefault;
      }
    }

    /// <summary>
    /// A plain int passed through both ways. This class applies no range check when staging it, and
    /// it has no Default counterpart.
    /// </summary>
    public int DesktopTextAntiAliasingGamma
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.DesktopTextAntiAliasingGamma;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return getAttrCmd.DesktopTextAntiAliasingGamma;
      }
      set 
      { 
        cmd.DesktopTextAntiAliasingGamma = value;
        dirty = true;
      }
    }

    public MotionCompensation MotionCompensation
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.MotionCompensation;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        // The query and set command name this field MotionComp.
        return (MotionCompensation) getAttrCmd.MotionComp;
      }
      set 
      { 
        cmd.MotionComp = (int) value;
        dirty = true;
      }
    }

    public MotionCompensation DefaultMotionCompensation
    {
      get 
      {
        AttachedAdapterAttributeID[] ids = new AttachedAdapterAttributeID[1];
        ids[0] = AttachedAdapterAttributeID.MotionCompensation;

        GetAdapterAttributes getAttrCmd = new GetAdapterAttributes(
          this.adapter.SafeDisplay.Name,
          ids);

        return (MotionCompensation) getAttrCmd.MotionCompDefault;
      }
    }

		// IAttributesApplier members
    bool IAttributesApplier.Dirty
    {
      // True once any setter has run since the last Apply, even if the staged value equals the
      // current one.
      get { return dirty; }
    }

    bool IAttributesApplier.Test(out CompletionTask[] tasks)
    {
      bool status = false;

      // Calls Test on the pending command carrying all staged values. The result is returned
      // as-is.
      status = cmd.Test();
      // Completion tasks are read from the command after the call, whatever the status. They are
      // then bound to this adapter's display, so callers always get the tasks array.
      tasks = CompletionTask.FromTaskData(this.adapter.SafeDisplay, (gcDrvCompletionTask[]) cmd.CompletionTasks);

      return status;
    }

    bool IAttributesApplier.Reset()
    {
      // Delegates to the pending command. The dirty flag is not touched here, so Dirty can still
      // report true after Reset.
      return this.cmd.Reset();
    }

    bool IAttributesApplier.Apply(out CompletionTask[] tasks)
    {
      bool status = false;
      // Sends every staged value in one call on the shared command.
      status = cmd.Apply();
      // Tasks are built from the command's completion data the same way as in Test.
      tasks = CompletionTask.FromTaskData(this.adapter.SafeDisplay, (gcDrvCompletionTask[]) cmd.CompletionTasks);
      // Cleared whatever status Apply returned, so after a false result Dirty still reads false.
      dirty = false;
      return status;
    }
	}
}
