namespace Startup
{
    /// <summary>
    /// Join status that NetGetJoinInformation reports.
    /// </summary>
    internal enum NetJoinStatus
    {
        NetSetupUnknownStatus = 0,
        NetSetupUnjoined,
        NetSetupWorkgroupName,
        NetSetupDomainName
    }
}
