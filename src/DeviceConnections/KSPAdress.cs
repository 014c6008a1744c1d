namespace DeviceConnections
{
    /// <summary>
    /// Address of a KSP node: application and node id
    /// </summary>
    public class KSPAdress
    {
        public byte AppId { get; set; }
        public byte NodeId { get; set; }
    }
}
