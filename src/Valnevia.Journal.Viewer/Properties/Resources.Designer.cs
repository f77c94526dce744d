namespace Valnevia.Journal.Viewer.Properties
{
    /// <summary>
    ///   Строки окна журнала; также по одной строке на имя Code и EventLevels (ищутся через ResourceManager).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Valnevia.Journal.Viewer.Properties.Resources", typeof(Resources).Assembly));

        internal static string Disconnected => ResourceManager.GetString("Disconnected", Culture);
        internal static string RequestingToDB => ResourceManager.GetString("RequestingToDB", Culture);
        internal static string Connected => ResourceManager.GetString("Connected", Culture);
        internal static string EventLevel => ResourceManager.GetString("EventLevel", Culture);
        internal static string EventCode => ResourceManager.GetString("EventCode", Culture);
        internal static string ProductName => ResourceManager.GetString("ProductName", Culture);
        internal static string ModuleName => ResourceManager.GetString("ModuleName", Culture);
        internal static string UserName => ResourceManager.GetString("UserName", Culture);
        internal static string ParameterName => ResourceManager.GetString("ParameterName", Culture);
        internal static string ParameterValue => ResourceManager.GetString("ParameterValue", Culture);
        internal static string NewEventReceived => ResourceManager.GetString("NewEventReceived", Culture);
        internal static string Day => ResourceManager.GetString("Day", Culture);
        internal static string Week => ResourceManager.GetString("Week", Culture);
        internal static string Month => ResourceManager.GetString("Month", Culture);
        internal static string ConnectionParametersWindowTitle => ResourceManager.GetString("ConnectionParametersWindowTitle", Culture);
        internal static string ConnectionWithSameParametersAlreadyExists => ResourceManager.GetString("ConnectionWithSameParametersAlreadyExists", Culture);
        internal static string Information => ResourceManager.GetString("Information", Culture);
    }
}
