using System;

namespace PC_Optimisation_Interface.Authentication
{
    public struct UserAccount
    {
        public string username;
        public string hardwareId;
        public AuthenticationLevel permissionLevel;
        public DateTime? expiryDate;
    }
}
