/*
 * Platform contract that reads the media permission status or requests it.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace App2
{
    public interface IMediaPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
