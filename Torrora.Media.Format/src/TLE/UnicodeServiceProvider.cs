namespace Torrora.Media.Format.TLE {
  /// <summary>
  /// Provides the supported text encodings and resolves a common one.
  /// </summary>
	public interface UnicodeServiceProvider {
    /// <summary>
    /// Encodings are exchanged as one-byte codes. The two getEncoding overloads convert between a
    /// code and its name.
    /// </summary>
    byte[] getSupportedEncodings();
    /// <summary>
    /// Picks a single code from the client list and the host list for both sides to use.
    /// </summary>
    byte resolveEncoding(byte[] clientSupportedEncodings, byte[] hostSupportedEncodings);
    string getEncoding(byte encodingType);
    byte getEncoding(string encodingType);
  }
}
