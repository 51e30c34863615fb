/*
 * Platform contract that reads the Bluetooth permission status or requests it.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace App2
{
    public interface IBluetoothPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
