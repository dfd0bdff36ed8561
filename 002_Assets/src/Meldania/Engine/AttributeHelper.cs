using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldania.Engine
{
    // Reflection over the game's own types.
    public static class AttributeHelper
    {
        // Every class of the game's assembly that implements the interface, abstract ones included; generic
        // definitions (such as ComposerComponent<TState>) are no classes to create.
        public static IEnumerable<Type> GetTypesImplementInterface<T>()
        {
            return typeof(AttributeHelper).Assembly.GetTypes().Where(t => t.IsClass && !t.ContainsGenericParameters && typeof(T).IsAssignableFrom(t));
        }
    }
}
