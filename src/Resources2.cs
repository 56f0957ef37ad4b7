/*
 * Lazily creates and caches one ResourceManager for the "TestavtMaker.Resources" resources in this
 * assembly, and stores an optional culture override for callers to read back.
 */
using System.Diagnostics;
using System.Resources;
using System.Runtime;
using System.Xml.Serialization;

[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources2 {
    
    /// <summary>
    /// Null until the first GetResourceManager call, which builds the manager and keeps it for
    /// every later call.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resources2() {
    }

    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TestavtMaker.Resources", typeof(Resources2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    /// <summary>
    /// Returns null until SetCulture has been called.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }

    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
}
