using System;

namespace Matrox.PowerDesk.Features
{
    /// <summary>
    /// The feature updater is responsible to keep the feature policies up to date.
    /// It must handle the notification that some aspect of a particular feature changed.
    /// It must also handle changes like the destination availability of characteristics.
    /// For that, it must be a listener of display change events and reevaluate all feature
    /// descriptor to update their validity.
    /// </summary>
    public class FeatureUpdater
    {
        /// <summary>
        /// Respond to a systemevents display change event.
        /// </summary>
        /// <param name="sender">The object which issued the event.</param>
        /// <param name="args">The SystemEventsArgs arguments.</param>
        public static void DisplayChanged(object sender, EventArgs args)
        {
            //After a display change, feature descriptors needs re-evaluation.
            //Go through all the feature descriptor and see if the changes of
            //configuration make then invalid.
            foreach (Features.IFeature feature in Features.Feature.GetAllInstances())
            {
                // The checks run from the most severe to the least, and only the first failing
                // check is reported for each feature.
                if (!feature.Adapter.Valid)
                {
                    // An adapter that is no longer valid is reported as a loss of support.
                    Feature.OnFeatureChange(feature, null, FeatureChanges.Support);
                }
                else if (!Matrox.PowerDesk.Features.Feature.IsSupported(feature.Type, feature.Adapter))
                {
                    Feature.OnFeatureChange(feature, null, FeatureChanges.Support);
                }
                else if (!Matrox.PowerDesk.Features.Feature.IsAvailable(feature.Type, feature.Adapter))
                {
                    Feature.OnFeatureChange(feature, null, FeatureChanges.Availability);
                }
                else if (!Feature.IsSourceCombinationValid(feature.Type, feature.Adapter, feature.Sources))
                {
                    // A source or destination combination that is no longer valid is reported as
                    // an availability change, not a loss of support.
                    Feature.OnFeatureChange(feature, null, FeatureChanges.Availability);
                }
                else if (!Feature.IsDestinationCombinationValid(feature.Type, feature.Adapter,
                                                                feature.Sources, feature.Destinations))
                {
                    Feature.OnFeatureChange(feature, null, FeatureChanges.Availability);
                }
                else
                {
                    // Every feature that still passes all checks is notified as well, with
                    // Unknown, so listeners hear about every display change.
                    Feature.OnFeatureChange(feature, null, FeatureChanges.Unknown);
                }
            }
        }
    }
}
