/*
 * Generic feature contract with a type, an integer handle, an adapter and settable source and
 * destination lists; GetIApplicable takes attribute updaters and returns an apply-completion
 * object.
 */
using System;

public delegate void FeatureChangedHandler(object sender, Matrox.PowerDesk.Features.FeatureChanges changes);

internal interface IFeature
{
	Matrox.PowerDesk.Features.FeatureType Type { get; }
	int Handle { get; }

	bool Active { get; set; }
	IAdapter Adapter { get; }

	IOutput[] Sources { get; set; }
	IOutput[] Destinations { get; set; }

	IApplyCompletion GetIApplicable(IAttributesUpdater[] updaters);
}

internal interface IAttributesUpdater
{
	void UpdateAttributes();
}
