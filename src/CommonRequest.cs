/*
 * A request type with no members, so it serializes to an empty JSON object.
 */
namespace Brariza.Cobp.SDK
{
    public class CommonRequest
    {
      

    }
}
