namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// How a value is written by <see cref="StreamingWriter.Write{T}(T, SerializationHint)"/>;
    /// the reader must be given the same hint.
    /// </summary>
    public enum SerializationHint
    {
        /// <summary>
        /// The value is written polymorphically: its type identity is written before it even when
        /// the declared type is sealed, and it is read back as that type.
        /// </summary>
        Object = 1
    }
}
