using ZaldeLix.Identifiable;
using ZaldeLix.State;

namespace ZaldeLix.Interpolation
{
    /// <summary>
    /// Implements a StateBehaviour to also act as an IInterpolatable.
    /// This is useful when dealing with things that you need to prevent
    /// sending too much information over the network.
    /// </summary>
    public abstract class InterpolateableStateBehaviour : StateBehaviour, IInterpolatable
    {
        private IInterpolateeCollection interpolatees = null;

        /// <summary>
        /// Implemented by child classes to create the IInterpolateeCollection.
        /// </summary>
        protected abstract IInterpolateeCollection GetInterpolatees();

        public IInterpolateeCollection Interpolatees
        {
            get
            {
                // The collection is created lazily and cached. Later changes to the fields that
                // GetInterpolatees reads are not picked up.
                if(interpolatees == null)
                {
                    interpolatees = GetInterpolatees();
                }
                return interpolatees;
            }
        }

        /// <summary>
        /// Reads the layout written by WriteT, and the flags must be read in the same order. With
        /// the first flag set, no float follows and the second flag selects 1 or 0.
        /// </summary>
        public static float ReadT(IReader reader)
        {
            BooleanReader booleanReader = new BooleanReader(reader);
            bool isT0Or1 = booleanReader.Read();
            // The second flag is always read so the reader stays aligned with the writer, which
            // always writes both flags.
            bool isT1 = booleanReader.Read();
            if (isT0Or1)
            {
                return isT1 ? 1.0f : 0.0f;
            }
            else
            {
                return reader.ReadSingle();
            }
        }

        public static void WriteT(IWriter writer, float t)
        {
            BooleanWriter booleanWriter = new BooleanWriter(writer);
            // Exact comparison: a value such as 0.9999f is written as a full float. For example, t
            // = 1 writes the flags true, true; t = 0.5 writes false, true followed by the float.
            bool isT0Or1 = t == 0 || t == 1;
            bool isT1 = t > 0;
            booleanWriter.Write(isT0Or1);
            booleanWriter.Write(isT1);
            // The flags are flushed before the optional float so that ReadT finds them in the same
            // order.
            booleanWriter.Close();

            if (!isT0Or1)
            {
                writer.Write(t);
            }
        }
    }
}
