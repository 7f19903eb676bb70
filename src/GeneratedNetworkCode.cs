/*
 * Each writer sends a null array as count 0, so the matching reader returns an empty array; the
 * readers never return null. Counts and ints are packed unsigned values, strings use the writer's
 * own string form, and a Card goes as packed id, then rank, then suit. Each reader allocates a new
 * array of the count it read before filling it.
 */
using UnityEngine.Networking;

namespace Unity
{
    /// <summary>
    /// Array readers and writers for the network messages: a count, then each element.
    /// </summary>
    public class GeneratedNetworkCode
    {
        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            writer.WritePackedUInt32((uint)(value == null ? 0 : value.Length));
            if (value == null) return;
            // Each int goes through uint and back, so negative values survive: -1 is written as
            // 4294967295 and read back as -1.
            foreach (int item in value) writer.WritePackedUInt32((uint)item);
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            int[] value = new int[reader.ReadPackedUInt32()];
            for (int i = 0; i < value.Length; i++) value[i] = (int)reader.ReadPackedUInt32();
            return value;
        }

        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            writer.WritePackedUInt32((uint)(value == null ? 0 : value.Length));
            if (value == null) return;
            foreach (string item in value) writer.Write(item);
        }

        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            string[] value = new string[reader.ReadPackedUInt32()];
            for (int i = 0; i < value.Length; i++) value[i] = reader.ReadString();
            return value;
        }

        public static void _WriteArrayCard_None(NetworkWriter writer, Card[] value)
        {
            writer.WritePackedUInt32((uint)(value == null ? 0 : value.Length));
            if (value == null) return;
            foreach (Card card in value)
            {
                writer.WritePackedUInt32((uint)card.id);
                writer.Write(card.rank);
                writer.Write(card.suit);
            }
        }

        public static Card[] _ReadArrayCard_None(NetworkReader reader)
        {
            Card[] value = new Card[reader.ReadPackedUInt32()];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = new Card();
                // C# evaluates arguments left to right, so id, rank and suit are read in the order
                // the writer put them.
                value[i].Set((int)reader.ReadPackedUInt32(), reader.ReadString(), reader.ReadString());
            }
            return value;
        }
    }
}
