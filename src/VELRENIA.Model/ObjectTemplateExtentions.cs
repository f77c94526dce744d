using Grid;
using VELRENIA.Utils;

namespace VELRENIA.Model
{
    /// <summary>
    /// Device templates: devices kept under the templates channel (Consts.TemplatesChannelID),
    /// edited like meters but with no agent and no meter behind them.
    /// </summary>
    public static class ObjectTemplateExtentions
    {
        public static bool IsTemplate(this IObjectBase @object)
        {
            return @object.Parent(o => o.IsType(Consts.TemplatesChannelID)) != null;
        }
    }
}
