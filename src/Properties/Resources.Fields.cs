namespace AudioNote.Properties {
    using System.Collections.Generic;

    /// <summary>
    ///    A strongly-typed resource class, for looking up localized strings etc.
    /// </summary>
    internal static partial class Resources {
        // Lookup table for resources found so far.
        private static Dictionary<string, string> stringTable;
        // Generated resource manager.
        private static Resources.ResourceManagerImpl resourceMgr;
    }
}
