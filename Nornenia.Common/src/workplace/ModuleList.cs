/*
 * A list of module models that adds no members of its own.
 */
using System.Collections.Generic;

namespace workplace
{
    public class ModuleList : List<IModuleModel>
    {
        
    }
}
