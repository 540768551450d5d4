namespace SeldeTec.Utility.Serialization.Streaming
{
    /// <summary>
    /// Reads one version of a type's contents from the stream.
    /// </summary>
    /// <param name="reader">The reader positioned at the contents.</param>
    /// <param name="o">
    /// Null when a whole object is read, in which case the handler builds and returns it; the
    /// object to fill when read through <see cref="StreamingReader.ReadIntoObjectContents{T}"/>,
    /// in which case the return value is ignored.
    /// </param>
    /// <returns>The object read.</returns>
    public delegate object ReadTypeFromStreamHandler(StreamingReader reader, object o);

    /// <summary>
    /// Writes one version of a type's contents to the stream.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="o">The object whose contents are written.</param>
    public delegate void WriteTypeToStreamHandler(StreamingWriter writer, object o);
}
