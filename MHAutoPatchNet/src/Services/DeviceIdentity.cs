namespace MHAutoPatchNet.Services;

/// <summary>
/// Hardware identity values of this machine: system id and its source, system UUID, baseboard,
/// disk and system serials, processor id, memory signature, network adapter set and a
/// hardware profile.
/// </summary>
public sealed record DeviceIdentity(
    string SystemId,
    string SystemIdSource,
    string SystemUuid,
    string BaseboardSerial)
{
    /// <summary>
    /// Unset values stay empty, which HasIdentifiers reads as absent.
    /// </summary>
    public string BaseboardSerialRaw { get; init; } = "";
    public string DiskSerial { get; init; } = "";
    public string DiskSerialRaw { get; init; } = "";
    public string SystemSerial { get; init; } = "";
    public string ProcessorId { get; init; } = "";
    public string MemorySignature { get; init; } = "";
    public string MacSet { get; init; } = "";
    public string HardwareProfile { get; init; } = "";

    /// <summary>
    /// Any one of the first three values suffices; disk and system serials count only when both are
    /// present.
    /// </summary>
    public bool HasIdentifiers => SystemId.Length > 0
        || SystemUuid.Length > 0
        || BaseboardSerial.Length > 0
        || (DiskSerial.Length > 0 && SystemSerial.Length > 0);
}
