/*
 * Builds pixel-touch and TV-adjust objects for display outputs through RemoteActivator, keying
 * each by the interface name joined with the arguments' ToString text. Create and
 * CreateAdapterOutput reject null arguments, then pass the key, a factory delegate and a nested
 * argument array. The public Activate methods read that array by position and call OutputManager
 * or AdapterHost2. CreateAll and CreateAllForAdapter call Create on the Output of each item
 * OutputManager returns.
 */
using Microsoft.VisualC;
using System;
using System.Collections;
using System.Runtime.Remoting;

public sealed class OutputFactory2
{
    private OutputFactory2() { }
    public static IPixelTouch Create(IOutputDisplay output)
    {
        if (output == null)
        {
            throw new ArgumentNullException("output");
        }

        // The key depends only on output.ToString(), so two outputs with the same string form
        // produce the same key.
        string fullName = typeof(IPixelTouch).ToString() + output.ToString();
        return (IPixelTouch)RemoteActivator.Activate(
            fullName,
            new ObjectFactoryDelegate(ActivateOutput),
            new object[] { new object[] { output } }
        );
    }

    public static IPixelTouch[] CreateAll()
    {
        ArrayList arrayList = new ArrayList();
        foreach (IPixelTouch touch in OutputManager.GetAll())
        {
            arrayList.Add(Create(touch.Output));
        }
        // ToArray with the element type gives a real IPixelTouch[], so the cast holds; no items
        // gives an empty array.
        return (IPixelTouch[])arrayList.ToArray(typeof(IPixelTouch));
    }

    public static IPixelTouch[] CreateAllForAdapter(IAdapter adapter)
    {
        ArrayList arrayList = new ArrayList();
        foreach (IPixelTouch touch in OutputManager.GetForAdapter(adapter))
        {
            arrayList.Add(Create(touch.Output));
        }
        return (IPixelTouch[])arrayList.ToArray(typeof(IPixelTouch));
    }

    public static MarshalByRefObject ActivateOutput(object[] parameters)
    {
        return (MarshalByRefObject)OutputManager.CreateOutput((IOutputDisplay)parameters[0]);
    }
}

public sealed class AdapterOutputFactory
{
    private AdapterOutputFactory() { }

    public static ITvAdjust CreateAdapterOutput(IAdapter adapter, IOutput output)
    {
        if (adapter == null)
        {
            throw new ArgumentNullException("adapter");
        }

        if (output == null)
        {
            throw new ArgumentNullException("output");
        }

        // Parts are joined with no separator, in the order interface, adapter, output.
        string fullName = typeof(ITvAdjust).ToString() + adapter.ToString() + output.ToString();
        return (ITvAdjust)RemoteActivator.Activate(
            fullName,
            new ObjectFactoryDelegate(ActivateAdapterOutput),
            new object[] { new object[] { adapter, output } }
        );
    }

    public static MarshalByRefObject ActivateAdapterOutput(object[] parameters)
    {
        // These indexes must match the adapter-then-output order of the array built in
        // CreateAdapterOutput.
        return (MarshalByRefObject)AdapterHost2.CreateTvAdjust((IAdapter)parameters[0], (IOutput)parameters[1]);
    }
}
