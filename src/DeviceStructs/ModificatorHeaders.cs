namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Modificator headers as bytes, for comparing with NodeModificator.Header.
    /// </summary>
    public static class ModificatorHeaders
    {
        public const byte NameSource = (byte)ModificatorHeader.NameSource;

        public const byte Value = (byte)ModificatorHeader.Value;
    }
}
