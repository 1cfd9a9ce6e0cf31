// Stand-in for the maker's account SDK (Netpower.AppBase, Netpower.Models.App): nobody signs in here,
// so the account always answers as for nobody signed in.
using Netpower.Models.App;

namespace Netpower.AppBase
{
    /// <summary>
    /// Entry point of the app's account.
    /// </summary>
    public class AppManager
    {
        public static AppManager Current { get; } = new AppManager();

        public Account Account { get; } = new Account();
    }
}

namespace Netpower.Models.App
{
    public enum AccountType
    {
        /// <summary>
        /// Nobody signed in.
        /// </summary>
        None
    }

    public class Account
    {
        /// <summary>
        /// The user signed in; here always nobody.
        /// </summary>
        public User User { get; } = new User();
    }

    public class User
    {
        /// <summary>
        /// Null: nobody signed in.
        /// </summary>
        public string? LoginId => null;

        public AccountType AccountType => AccountType.None;
    }

    public static class AccountTypeEx
    {
        /// <summary>
        /// The platform a user signed in with; empty for nobody signed in, the only account type here.
        /// </summary>
        public static string GetLoginPlatformString(AccountType accountType) => string.Empty;
    }
}
