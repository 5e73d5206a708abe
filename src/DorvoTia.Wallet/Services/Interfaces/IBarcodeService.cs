/*
 * Declares a two-way conversion between a barcode string and its encoded form.
 */
namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface IBarcodeService
    {
        string Encode(string barcode);
        string Decode(string encryptedBarcode);
    }
}
