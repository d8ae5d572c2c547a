/*
 * Subtype of ProjectResult that adds no members; it exists only as a distinct type.
 */
namespace Janus.Core.Models.Results
{
    public class ParserProjectResult : ProjectResult
    {
    }
}
