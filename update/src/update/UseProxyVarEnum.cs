namespace update
{
    /// <summary>
    /// How downloads reach the Internet: directly, through the system proxy, or through the user's own proxy.
    /// </summary>
    public enum UseProxyVarEnum
    {
        e_not_use = 0,
        e_use_config = 1,
        e_use_cust = 2
    }
}
