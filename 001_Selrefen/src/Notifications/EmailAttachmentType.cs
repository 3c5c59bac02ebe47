/*
 * Email attachment kinds: None, Image or Video, numbered 0 to 2.
 */
namespace Selrefen.Notifications {
    public enum EmailAttachmentType {
        None, Image, Video
    }
}
