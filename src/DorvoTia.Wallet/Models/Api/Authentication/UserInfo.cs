namespace DorvoTia.Wallet.Models.Api.Authentication
{
    /// <summary>
    /// What the identity server's userinfo endpoint says of the signed-in user.
    /// </summary>
    public class UserInfo
    {
        public string Sub { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
