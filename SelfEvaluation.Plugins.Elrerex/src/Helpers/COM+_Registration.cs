namespace SelfEvaluation.Plugins.Elrerex.Helpers
{
    /// <summary>
    /// Dictates what kind of logon is being initiated.
    /// </summary>
    public enum LogonSessionType : uint
    {
        /// <summary>
        /// Use the system default logon behavior.
        /// </summary>
        ProviderDefault = 0,

        /// <summary>
        /// An interactive login (security dialog type login). Password is passed in the clear and must be the security principal's password.
        /// Use for rarely used functions that require interactivity and cached credentials cannot be used. Will fail if domain controller cannot be located.
        /// </summary>
        Interactive = 2,

        /// <summary>
        /// Fast network logon request. Password is passed in the clear and must be the security principal's password.
        /// Used for normal login to computers over a network, increased performance over interactive logon, but does not work in all instances.
        /// </summary>
        Network = 3,

        /// <summary>
        /// Explicit values skip 1 and 6, so members must keep their numbers and never be derived
        /// from declaration order.
        /// </summary>
        Batch = 4,

        Service = 5,

        Unlock = 7,

        /// <summary>
        /// Password is passed in the clear and must be the security principal's password.
        /// </summary>
        NetworkCleartext = 8,

        /// <summary>
        /// Any other uint cast to this type still compiles and runs but names no member.
        /// </summary>
        NewCredentials = 9
    }
}
