/*
 * Declares keyed string encryption and decryption, both taking the key as a string.
 */
namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface IEncryptionService
    {
        string EncryptString(string key, string toEncrypt);
        string DecryptString(string key, string toDecrypt);
    }
}
