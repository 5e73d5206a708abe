/*
 * Turns a barcode into an encrypted, time-stamped payload and undoes the outer layer of that
 * encryption. Encode makes a time-based one-time code from the key string. GenerateBarcode then
 * reads the stored user email and encrypts it, joins code, barcode and encrypted email with
 * hyphens, and encrypts the whole string again with the same key. Decode removes only the outer
 * layer, so its result still holds the one-time code and the inner encrypted email.
 */
using System;
using System.Text;
using OtpNet;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;

namespace DorvoTia.Wallet.Services
{
    public class BarcodeService : IBarcodeService
    {
        IEncryptionService _encryptionService;
        IPropertiesService _propertiesService;
        /// <summary>
        /// The same key string feeds the TOTP generator and both layers of encryption, so changing
        /// it stops Decode from reading any payload made with the earlier value.
        /// </summary>
        string _secretKey = "REPLACE_WITH_BARCODE_SECRET_KEY";

        public BarcodeService(IEncryptionService encryptionService, IPropertiesService propertiesService)
        {
            _encryptionService = encryptionService;
            _propertiesService = propertiesService;
        }

        #region Encryption

        public string Encode(string barcode)
        {
            var secretKey = Encoding.UTF8.GetBytes(_secretKey);
            // With a 15-second step, calls made 3 s and 14 s into a window get the same code, and
            // a call 16 s in gets the next one.
            var totp = new Totp(secretKey, 15, OtpHashMode.Sha256); // Code expires in 15 secs

            var currentTime = DateTime.UtcNow;
            var oneTimeCode = totp.ComputeTotp(currentTime);

            return GenerateBarcode(barcode, oneTimeCode);
        }

        /// <summary>
        /// Used to decode data from EncodedBarcodes
        /// </summary>
        /// <param name="encryptedBarcode">Encrypted string</param>
        /// <returns>The decrypted data</returns>
        public string Decode(string encryptedBarcode)
        {
            var barcodeData = _encryptionService.DecryptString(_secretKey, encryptedBarcode);
            return barcodeData;
        }

        string GenerateBarcode(string barcode, string oneTimeCode)
        {
            var email = _propertiesService.Get<string>(UserDataKeys.UserEmail);
            // A missing email becomes an empty string, so EncryptString always gets text and the
            // payload carries the encryption of that empty string.
            if (email == null)
            {
                email = "";
            }

            var encryptedUser = _encryptionService.EncryptString(_secretKey, email);

            // Base64 output has no hyphens, so the encrypted user part never adds separators, but
            // a barcode that contains hyphens yields more than three parts when the decoded text
            // is split on '-'.
            var combined = $"{oneTimeCode}-{barcode}-{encryptedUser}";

            var encryptedBarcode = _encryptionService.EncryptString(_secretKey, combined);

            return encryptedBarcode;
        }


        #endregion
    }
}
