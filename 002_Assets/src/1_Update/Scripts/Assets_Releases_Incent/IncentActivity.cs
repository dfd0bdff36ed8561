/*
 * Builds a registry holding one instance of every non-abstract type that AttributeHelper reports
 * as implementing IIncentActivity, keyed by its exact type. The static constructor fills it once.
 * Callers then look activities up either by type or by the IncentActivityId that each instance
 * reports.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Meldania.Engine;

public class IncentActivity : MonoBehaviour
{
    Dictionary<Type, IncentActivityBase> incentActivities = new Dictionary<Type, IncentActivityBase>();

    public static IncentActivity Instance
    {
        get;
        private set;
    }

    static IncentActivity()
    {
        // Instance must be assigned before Start runs, because Start adds its entries through
        // Instance.
        Instance = new IncentActivity();
        Instance.Start();
    }

    public IncentActivity()
    {
    }

    public T Find<T>() where T : IncentActivityBase
    {
        return (T)Find(typeof(T));
    }

    public object Find(Type type)
    {
        // Keys are concrete types only, so asking for an abstract base such as
        // IncentActivity_FreeEggBase returns null.
        if (incentActivities.ContainsKey(type))
        {
            return incentActivities[type];
        }

        return null;
    }

    public T Find<T>(IncentActivityId incentActivityId) where T : IncentActivityBase
    {
        // This is a linear scan that returns the first instance whose id matches. If two types
        // report the same id, which one wins depends on dictionary enumeration order.
        foreach (KeyValuePair<Type, IncentActivityBase> item in incentActivities)
        {
            if (item.Value.IncentActivityId == incentActivityId)
            {
                return (T)item.Value;
            }
        }

        return null;
    }

    void Start()
    {
        var incentActivityTypes = AttributeHelper.GetTypesImplementInterface<IIncentActivity>();
        foreach (var incentActivityType in incentActivityTypes)
        {
            if (incentActivityType.IsAbstract)
                continue;

            IncentActivityBase incentActivity = (IncentActivityBase)Activator.CreateInstance(incentActivityType);
            Instance.incentActivities.Add(incentActivityType, incentActivity);
        }
    }
}
