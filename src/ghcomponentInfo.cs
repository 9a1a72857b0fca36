using Grasshopper.Kernel;

namespace TRfemGH
{
    /// <summary>
    /// The plug-in's name and version, read by the host when it loads the plug-in.
    /// </summary>
    public class ghcomponentInfo : GH_AssemblyInfo
    {
        public static string version = "1.0.0";

        public override string Name => "TRfem";

        public override string Version => version;
    }
}
