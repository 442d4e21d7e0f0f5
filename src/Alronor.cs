/*
 * Holds one user's session values in settable properties. Most properties wrap a private field,
 * and the other code shown here only writes or reads them. Nothing is checked, derived or linked
 * between the values. The empty constructor leaves every field at its initial value.
 */
namespace elraLor
{
    /// <summary>
    /// Per-user session state; reached through ConnectionM.Session, which the crash log reads.
    /// </summary>
    public class Alronor
    {
        /// <summary>
        /// String fields start as empty strings, so the matching getters return "" rather than null
        /// until something is assigned.
        /// </summary>
        private string g_AppGUID = "";
        private string g_AppName = "";
        private string g_UserName = "";
        private string g_UserGUID = "";
        private string g_UserEmail = "";
        private string g_UserPhone = "";
        private string g_Password = "";
        /// <summary>
        /// The flags start false and EmployeeId starts at 0 until they are set.
        /// </summary>
        private bool g_IsSignIn;
        /// <summary>
        /// This field has no initializer, so CustObj returns null until a customer is assigned.
        /// </summary>
        private Customer g_Cust;
        private bool g_IsAdmin;
        private string g_JWTToken = "";
        private int g_EmployeeId;

        public Alronor()
        {
        }

        public Customer CustObj
        {
            get => g_Cust;
            set => g_Cust = value;
        }

        public bool IsSignIn
        {
            get => g_IsSignIn;
            set => g_IsSignIn = value;
        }

        public bool IsAdmin
        {
            get => g_IsAdmin;
            set => g_IsAdmin = value;
        }

        public string Password
        {
            get => g_Password;
            set => g_Password = value;
        }

        public string Phone
        {
            get => g_UserPhone;
            set => g_UserPhone = value;
        }

        public string Email
        {
            get => g_UserEmail;
            set => g_UserEmail = value;
        }

        public string UserGUID
        {
            get => g_UserGUID;
            set => g_UserGUID = value;
        }

        public string UserName
        {
            get => g_UserName;
            set => g_UserName = value;
        }

        public string JWTToken
        {
            get => g_JWTToken;
            set => g_JWTToken = value;
        }

        public string AppName
        {
            get => g_AppName;
            set => g_AppName = value;
        }

        public string AppGUID
        {
            get => g_AppGUID;
            set => g_AppGUID = value;
        }

        public int EmployeeId
        {
            get => g_EmployeeId;
            set => g_EmployeeId = value;
        }
        /// <summary>
        /// These three auto-properties have no initializer, so unlike the wrapped fields above they
        /// are null until set.
        /// </summary>
        public string PushMeny { get; set; }
        public string PushMessage { get; set; }
        public string PushTitle { get; set; }

    }
}
