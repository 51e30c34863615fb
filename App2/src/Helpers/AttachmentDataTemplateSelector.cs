using _WELVOTRO.MobileCommon;
using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// Picks the template of a chat message attachment by its AttachmentType; an attachment without
    /// a known type is shown as a picture.
    /// </summary>
    public class AttachmentDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImageFileTemplate { get; set; }
        public DataTemplate VirtualMeetingInvitationTemplate { get; set; }
        public DataTemplate PdfFileTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch (((ChatMessageAttachment)item).AttachmentType)
            {
                case AttachmentType.VirtualMeetingInvitation:
                    return VirtualMeetingInvitationTemplate;
                case AttachmentType.PdfFile:
                    return PdfFileTemplate;
                default:
                    return ImageFileTemplate;
            }
        }
    }
}
