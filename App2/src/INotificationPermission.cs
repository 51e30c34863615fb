/*
 * Platform contract that reads the notification permission status or requests it.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace App2
{
    public interface INotificationPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
