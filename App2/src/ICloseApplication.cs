/*
 * An interface with no members, so implementing it adds nothing to call.
 */
namespace App2
{
    public interface ICloseApplication
    {
    }
}
