/*
 * Platform contract that returns the operating system's API level as an integer.
 */
namespace App2
{
    public interface IOsVersion
    {
        int GetApiLevel();
    }
}
