using System;
using System.Net.Http;
using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// A picture kept in the backend's file storage, loaded by its FileGUID when the image view asks
    /// for it. The callbacks tell the view when loading starts and ends, or that the picture is
    /// missing.
    /// </summary>
    public class FileStorageImageSource : StreamImageSource
    {
        public FileStorageImageSource(string fileGuid, int? groupMeetingID, Action indicateStart, Action indicateDone, Action deletePhoto)
        {
            FileGuid = fileGuid;
            Stream = async cancellationToken =>
            {
                indicateStart();
                try
                {
                    var url = App.Current.ServiceURL + "GetFile?fileGUID=" + fileGuid;
                    if (groupMeetingID != null)
                    {
                        url += "&groupMeetingID=" + groupMeetingID;
                    }
                    var fileStream = await new HttpClient().GetFileStreamAsync(url);
                    if (fileStream == null || fileStream.Length == 0)
                    {
                        deletePhoto();
                        return null;
                    }
                    indicateDone();
                    return fileStream;
                }
                catch (Exception)
                {
                    deletePhoto();
                    return null;
                }
            };
        }

        public string FileGuid { get; }
    }
}
