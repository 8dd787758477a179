using System;
using System.IO;
using System.Reflection;

internal class EmbeddedData
{
    public static int GetInt(int a)
    {
        return EmbeddedData.DataTable.Instance.Ints[a];
    }
    public static long GetLong(int a)
    {
        return EmbeddedData.DataTable.Instance.Longs[a];
    }
    public static float GetFloat(int a)
    {
        return EmbeddedData.DataTable.Instance.Floats[a];
    }
    public static double GetDouble(int a)
    {
        return EmbeddedData.DataTable.Instance.Doubles[a];
    }
    public static System.Array Deserialize(byte[] a)
    {
        using (Stream stream = StreamHelper.ax(new MemoryStream(a)))
        {
            return EmbeddedData.DataTable.ReadArray(stream);
        }
    }
    public static string DecodeText()
    {
        char[] charArray = "#><+".ToCharArray();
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
        /// Declared before Instance because static initializers run in textual order, so the
        /// constructor below would otherwise find this field still null.
        /// </summary>
        private static readonly EmbeddedData.NameProvider resourceName = new EmbeddedData.NameProvider(EmbeddedData.DecodeText);
        public static readonly EmbeddedData.DataTable Instance = new EmbeddedData.DataTable();
        internal int[] Ints;
        internal long[] Longs;
        internal float[] Floats;
        internal double[] Doubles;

        private DataTable()
        {
            // The table is built once, on first touch of DataTable, from the resource whose name
            // this provider returns.
            Stream manifestResourceStream = StreamHelper.ax(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName.Invoke()));
            this.Load(manifestResourceStream);
        }

        private void Load(Stream a)
        {
            BinaryReader binaryReader = new BinaryReader(a);

            // Each count is stored masked with its own constant. A count of zero or less leaves
            // that array null, so the matching getter then throws.
            int count = binaryReader.ReadInt32() ^ 114884385;
            if (count > 0)
            {
                this.Ints = new int[count];
                // Filled from the last index down, so the stream holds element count-1 first and
                // element 0 last.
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
                // Floats and doubles are stored unmasked.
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

        internal static System.Array ReadArray(Stream a)
        {
            BinaryReader binaryReader = new BinaryReader(a);
            int length = binaryReader.ReadInt32() ^ 0x606B02FA;
            // The type name is always read, even for kinds 1 and 2, which never use it, to stay
            // aligned with the stream.
            string typeName = binaryReader.ReadString();
            byte kind = binaryReader.ReadByte();
            // Kinds 1 and 2 return byte and char arrays directly, with no type lookup.
            if (kind == 1)
            {
                byte[] buffer = new byte[length];
                binaryReader.Read(buffer, 0, length);
                return buffer;
            }
            if (kind == 2)
            {
                return binaryReader.ReadChars(length);
            }
            // Passing true makes an unknown type name throw rather than return null.
            Array instance = Array.CreateInstance(System.Type.GetType(typeName, true), length);
            FillArray(kind, instance, length, binaryReader);
            return instance;
        }

        /// <summary>
        /// The kind is checked for every element, so an unknown kind throws only when c is above
        /// zero. Each value must match the element type of b, or SetValue throws.
        /// </summary>
        private static void FillArray(byte a, Array b, int c, BinaryReader d)
        {
            for (int index = 0; index < c; index++)
            {
                object obj;
                switch (a)
                {
                    case 3:
                        obj = d.ReadBoolean();
                        break;
                    case 4:
                        obj = d.ReadDouble();
                        break;
                    case 5:
                        obj = d.ReadInt16();
                        break;
                    case 6:
                        obj = d.ReadInt32();
                        break;
                    case 7:
                        obj = d.ReadInt64();
                        break;
                    case 8:
                        obj = d.ReadSByte();
                        break;
                    case 9:
                        obj = d.ReadSingle();
                        break;
                    case 10:
                        obj = d.ReadUInt16();
                        break;
                    case 11:
                        obj = d.ReadUInt32();
                        break;
                    case 12:
                        obj = d.ReadUInt64();
                        break;
                    case 13:
                        obj = d.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                b.SetValue(obj, index);
            }
        }
    }

    private delegate string NameProvider();
}
