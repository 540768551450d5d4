namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// Static entry point of the stream serializer. It holds no members; reading and writing go
    /// through <see cref="StreamingReader"/> and <see cref="StreamingWriter"/>.
    /// </summary>
    public static class StaticStreamSerializer
    {
    }
}
