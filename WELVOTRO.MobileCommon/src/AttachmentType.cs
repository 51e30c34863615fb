/*
 * Integer codes for attachment kinds, kept as plain constants rather than an enum.
 */
namespace _WELVOTRO.MobileCommon
{
    public static class AttachmentType
    {
        public const int ImageFile = 1;

        public const int VirtualMeetingInvitation = 2;

        public const int PdfFile = 3;
    }
}
