/*
 * Enumerations describing an event history entry: its category, its importance, the kind of action
 * it offers and flags on that action.
 */
using System;
using Newtonsoft.Json.Linq;

namespace JalviBex.Api
{
    public enum EventCategory
    {
        Generic,
        Tip,
        Offer,
        Promotion,
        Security,
        Subscription,
        Update,

        // Vision features' categories
        FeatureAV = 100,
        /// <summary>
        /// These continue from 100, so FeatureOLS through FeatureAutomatedTasks take 101 to 105.
        /// </summary>
        FeatureOLS,
        FeatureVPN,
        FeatureKey,
        FeatureSWUP,
        FeatureAutomatedTasks
    }

    public enum EventImportance
    {
        Critical,
        Warning,
        OK,
        Info
    }

    public enum EventActionType
    {
        None,
        Link,
        CUIF,
        IPC,
        IPC_JSON
    }

    [Flags]
    public enum EventActionFlags : uint
    {
        None = 0,
        Shield = 1 << 0
    }
}
