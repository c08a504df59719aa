/*
 * CheckMD5 outcome: match or skipped check, hash mismatch, or missing or unreadable file.
 */
namespace FlasherGui {
    public enum MD5Result {
        OK,
        Mismatch,
        Error
    }
}
