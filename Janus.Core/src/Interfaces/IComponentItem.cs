/*
 * Model items render themselves as indented text; TextExporter calls PrintPretty.
 */
namespace Janus.Core.Interfaces
{
    public interface IComponentItem
    {
        public string PrintPretty(string indent, bool last, string edgeInfo = "");
    }
}
