/*
 * Platform contract with one call to enable screen rotation and one to disable it.
 */
namespace App2
{
    public interface IRotationController
    {
        void EnableRotation();
        void DisableRotation();
    }
}
