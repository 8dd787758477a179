/*
 * Loads tables of ints, longs, floats and doubles once from a manifest resource of the executing
 * assembly and serves their values by index, and rebuilds typed arrays from byte buffers. The
 * resource name comes from DecodeText through a NameProvider delegate held by the nested DataTable
 * singleton, whose constructor opens the resource and calls Load. Deserialize wraps bytes in a
 * MemoryStream and passes it to ReadArray, which reads a keyed length, a type name and a kind byte
 * before the elements.
 */
using System;
using System.IO;
using System.Reflection;

internal class EmbeddedData
{
    /// <summary>
    /// Throws NullReferenceException when the resource stored no ints, because a count of zero or
    /// less leaves Ints null; the other getters behave the same for their tables.
    /// </summary>
    public static int GetInt(int index)
    {
        return EmbeddedData.DataTable.Instance.Ints[index];
    }
    public static long GetLong(int index)
    {
        return EmbeddedData.DataTable.Instance.Longs[index];
    }
    public static float GetFloat(int index)
    {
        return EmbeddedData.DataTable.Instance.Floats[index];
    }
    public static double GetDouble(int index)
    {
        return EmbeddedData.DataTable.Instance.Doubles[index];
    }
    public static System.Array Deserialize(byte[] data)
    {
        // The using block disposes the stream whether ReadArray returns or throws.
        using (Stream stream = StreamHelper.ax(new MemoryStream(data)))
        {
            return EmbeddedData.DataTable.ReadArray(stream);
        }
    }
    public static string DecodeText()
    {
        char[] charArray = "#><+".ToCharArray();
        // Each character is XORed with 104 on its own, so walking from the end gives the same
        // result as walking forward.
        for (int index = charArray.Length - 1; index >= 0; index--)
        {
            charArray[index] = (char)(charArray[index] ^ 104);
        }
        return new string(charArray);
    }

    public EmbeddedData()
    {
    }

    private sealed class DataTable
    {
        /// <summary>
        /// Declared before Instance because static field initializers run in textual order, so the
        /// name provider exists when the constructor uses it.
        /// </summary>
        private static readonly EmbeddedData.NameProvider resourceName = new EmbeddedData.NameProvider(EmbeddedData.DecodeText);
        public static readonly EmbeddedData.DataTable Instance = new EmbeddedData.DataTable();
        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;

        private DataTable()
        {
            Stream manifestResourceStream = StreamHelper.ax(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName.Invoke()));
            this.Load(manifestResourceStream);
        }

        private void Load(Stream stream)
        {
            BinaryReader binaryReader = new BinaryReader(stream);

            // Each section is a count XORed with its own key, then that many values; elements are
            // stored from the last index down, so with a count of 3 the first value read lands in
            // Ints[2] and the last in Ints[0].
            int count = binaryReader.ReadInt32() ^ 114884385;
            if (count > 0)
            {
                this.Ints = new int[count];
                while (--count >= 0)
                    this.Ints[count] = binaryReader.ReadInt32() ^ 1495654057;
            }

            count = binaryReader.ReadInt32() ^ 0x7F1F5066;
            if (count > 0)
            {
                this.Longs = new long[count];
                while (--count >= 0)
                    this.Longs[count] = binaryReader.ReadInt64() ^ 0x6BB8E9EBL;
            }

            count = binaryReader.ReadInt32() ^ 738578192;
            if (count > 0)
            {
                this.Floats = new float[count];
                // Floats and doubles are stored without a key, unlike the counts.
                while (--count >= 0)
                    this.Floats[count] = binaryReader.ReadSingle();
            }

            count = binaryReader.ReadInt32() ^ 1351840052;
            if (count > 0)
            {
                this.Doubles = new double[count];
                while (--count >= 0)
                    this.Doubles[count] = binaryReader.ReadDouble();
            }
        }

        internal static System.Array ReadArray(Stream stream)
        {
            BinaryReader binaryReader = new BinaryReader(stream);
            // The type name is always read, even for kinds 1 and 2, which don't use it, so the
            // stream stays aligned for the element data.
            int length = binaryReader.ReadInt32() ^ 0x606B02FA;
            string typeName = binaryReader.ReadString();
            byte kind = binaryReader.ReadByte();
            if (kind == 1)
            {
                byte[] buffer = new byte[length];
                // Read can return fewer bytes than length if the stream ends early; any unread
                // positions stay zero.
                binaryReader.Read(buffer, 0, length);
                return buffer;
            }
            if (kind == 2)
            {
                // Here length counts characters, which BinaryReader decodes with its default UTF-8
                // encoding, so the bytes consumed can exceed length.
                return binaryReader.ReadChars(length);
            }
            // GetType with throwOnError true throws if the name does not resolve, and a negative
            // length makes CreateInstance throw.
            Array instance = Array.CreateInstance(System.Type.GetType(typeName, true), length);
            FillArray(kind, instance, length, binaryReader);
            return instance;
        }

        /// <summary>
        /// The kind is checked for every element, so an unknown kind throws only when count is above
        /// zero. Each value must match the element type of array, or SetValue throws.
        /// </summary>
        private static void FillArray(byte kind, Array array, int count, BinaryReader reader)
        {
            for (int index = 0; index < count; index++)
            {
                object obj;
                switch (kind)
                {
                    case 3:
                        obj = reader.ReadBoolean();
                        break;
                    case 4:
                        obj = reader.ReadDouble();
                        break;
                    case 5:
                        obj = reader.ReadInt16();
                        break;
                    case 6:
                        obj = reader.ReadInt32();
                        break;
                    case 7:
                        obj = reader.ReadInt64();
                        break;
                    case 8:
                        obj = reader.ReadSByte();
                        break;
                    case 9:
                        obj = reader.ReadSingle();
                        break;
                    case 10:
                        obj = reader.ReadUInt16();
                        break;
                    case 11:
                        obj = reader.ReadUInt32();
                        break;
                    case 12:
                        obj = reader.ReadUInt64();
                        break;
                    case 13:
                        obj = reader.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                array.SetValue(obj, index);
            }
        }
    }

    private delegate string NameProvider();
}
