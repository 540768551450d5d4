/*
 * Holds a user name, a password hash stored as a Guid and a server address. It registers a version
 * 1 streaming handler that reads and writes those three values.
 */
using System;
using SeldeTec.Utility.Serialization.Streaming;

namespace SeldeTec.Syncro
{
	[AutoRegisterTypeHandler]
	public struct SyncroSettings
	{
		const int _version = 1;
		public static readonly SyncroSettings Empty = new SyncroSettings();

		public SyncroSettings(string userame, Guid passwordHash, Uri serverLocation) : this() {
			this.Username = userame;
			this.PasswordHash = passwordHash;
			this.ServerLocation = serverLocation;
		}

		public string Username;
		public Guid PasswordHash;
		public Uri ServerLocation;

		static void RegisterTypeHandler() {
			TypeHandlers.RegisterTypeHandler<SyncroSettings>((short)_version,
				delegate(StreamingReader reader, object o) {
					// The reader must use the same field order as the writer below, or stored
					// settings would be read into the wrong fields.
					return new SyncroSettings() {
						Username = reader.Read<string>(),
						PasswordHash = reader.Read<Guid>(),
						ServerLocation = reader.Read<Uri>(),
					};
				},
				delegate(StreamingWriter writer, object o) {
					var settings = (SyncroSettings)o;
					writer.Write<string>(settings.Username);
					writer.Write<Guid>(settings.PasswordHash);
					writer.Write<Uri>(settings.ServerLocation);
				}
			);
		}

	}
}
