using System.IO;

namespace net.torrora.bb.platform.utility.io {
    /// <summary>
    /// Adapts streams to binary readers and writers; a null stream gives null instead of an
    /// exception.
    /// </summary>
    public class IO {
        private IO() {}

        public static BinaryReader toDataInputStream(Stream ins) {
            if (ins == null) {
                return null;
            }
            // BinaryReader reads little-endian values.
            return new BinaryReader(ins);
        }

        // NOTE: DataOutputStream does not exist as the same notion as .Net Framework,
        //       but the formating methods are exactly the same as BinaryWriter.
        public static BinaryWriter toDataOutputStream(Stream outs) {
            if (outs == null) {
                return null;
            }
            return new BinaryWriter(outs);
        }
    }
}
