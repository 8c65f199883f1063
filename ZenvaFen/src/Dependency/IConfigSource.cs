/*
 * Contract for listing menu items by an integer type and exposing the custom config sections.
 */
using System.Collections.Generic;

namespace ZenvaFen.Dependency
{
    public interface IConfigSource
    {
        IEnumerable<IMenuItem> List(int type);
        IEnumerable<ConfigCustomSection> CustomSections { get; }
    }
    
}
