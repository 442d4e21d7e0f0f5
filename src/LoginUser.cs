/*
 * Data holder carrying a user name, an app value and a password for a login.
 */
namespace elraLor
{
    public class LoginUser
    {
        public string UserName { get; set; }    

        public string App { get; set; }

        public string Password { get; set; }
    }
}
