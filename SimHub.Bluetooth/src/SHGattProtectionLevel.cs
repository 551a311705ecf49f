/*
 * Security a characteristic requires, numbered for a direct cast from the platform value.
 */
namespace SimHub.Bluetooth
{
	public enum SHGattProtectionLevel
    {
        Plain = 0,
        AuthenticationRequired = 1,
        EncryptionRequired = 2,
        EncryptionAndAuthenticationRequired = 3
    }
}
