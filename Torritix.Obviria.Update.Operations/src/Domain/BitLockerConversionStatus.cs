/*
 * Lists BitLocker conversion states: fully decrypted or encrypted, encryption or decryption in
 * progress, and encryption or decryption paused.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public enum BitLockerConversionStatus : uint
    {
        FullyDecrypted = 0x00000000,

        FullyEncrypted = 0x00000001,

        EncryptionInProgress = 0x00000002,

        DecryptionInProgress = 0x00000003,

        EncryptionPaused = 0x00000004,

        DecryptionPaused = 0x00000005
    }
}
