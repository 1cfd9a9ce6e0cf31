// Stand-in for the maker's analytics SDK (Netpower.Analysis.Models, Torlavex.Analysis.Models): only the event parameters;
// the program's MyAppUtils writes tracked events to its log instead of sending them.
using System.Collections.Generic;

namespace Netpower.Analysis.Models
{
    /// <summary>
    /// Named values of one tracked event.
    /// </summary>
    public class CustomEventParams : Dictionary<string, string>
    {
    }
}

namespace Torlavex.Analysis.Models
{
    /// <summary>
    /// The same event parameters under the SDK's other name.
    /// </summary>
    public class CustomEventParams : Netpower.Analysis.Models.CustomEventParams
    {
    }
}
