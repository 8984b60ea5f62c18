/// <summary>
/// The native log client of the lost native half of this assembly. Managed code never creates
/// one: the managed parser hands its log lines straight to UpgradeXMLParser._log.
/// </summary>
internal struct DebugLogClient
{
}
