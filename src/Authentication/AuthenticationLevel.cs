namespace PC_Optimisation_Interface.Authentication
{
    public enum AuthenticationLevel
    {
        ADMIN,
        ELITE_ACCESS,
        STANDARD_ACCESS,
        FREE_ACCESS,
        NO_ACCESS
    }
}
