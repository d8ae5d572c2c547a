/*
 * Output format choices; the exporters here cover JSON, DOT and Text.
 */
namespace Janus.Core.Enums
{
    public enum EOutputType
    {
        JSON,
        MD,
        DOT,
        Text
    }
}
