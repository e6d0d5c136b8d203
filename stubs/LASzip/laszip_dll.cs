// Stands in for LASzip's laszip.net reader (laszip_dll): reads the header and the point records
// of an uncompressed LAS file (versions 1.0 to 1.4, point formats 0 to 10). Compressed (LAZ)
// files are refused.
using System;
using System.IO;
using System.Text;

namespace laszip.net
{
    public class laszip_header
    {
        public byte version_major;
        public byte version_minor;
        public ushort header_size;
        public uint offset_to_point_data;
        public byte point_data_format;
        public ushort point_data_record_length;
        public uint number_of_point_records;
        public double x_scale_factor, y_scale_factor, z_scale_factor;
        public double x_offset, y_offset, z_offset;
        public double max_x, min_x, max_y, min_y, max_z, min_z;
        public ulong extended_number_of_point_records;
    }

    public class laszip_point
    {
        public int X, Y, Z;
        public ushort intensity;
        public byte return_number;
        public byte number_of_returns_of_given_pulse;
        public byte classification;
        public byte extended_return_number;
        public byte extended_number_of_returns;
    }

    public class laszip_dll
    {
        public laszip_header header = new laszip_header();
        public laszip_point point = new laszip_point();
        private BinaryReader reader;
        private string error;

        /// <summary>Opens the file and reads its header; 0 on success, 1 on failure.</summary>
        public int laszip_open_reader(string file_name, ref bool is_compressed)
        {
            is_compressed = false;
            BinaryReader r = null;
            try
            {
                r = new BinaryReader(File.OpenRead(file_name));
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "LASF") return Fail("not a LAS file", r);
                var h = new laszip_header();
                r.BaseStream.Position = 24;
                h.version_major = r.ReadByte();
                h.version_minor = r.ReadByte();
                r.BaseStream.Position = 94;
                h.header_size = r.ReadUInt16();
                h.offset_to_point_data = r.ReadUInt32();
                r.ReadUInt32(); // number of variable length records
                byte format = r.ReadByte();
                // LAZ marks compression in the two high bits of the point format.
                if ((format & 0xC0) != 0)
                {
                    is_compressed = true;
                    // A LAZ file is refused here: the call returns 1 with is_compressed set to
                    // true. The LASzip library itself decompresses LAZ files and reads their
                    // points.
                    return Fail("compressed LAZ is not supported", r);
                }
                h.point_data_format = format;
                h.point_data_record_length = r.ReadUInt16();
                h.number_of_point_records = r.ReadUInt32();
                r.BaseStream.Position = 131;
                h.x_scale_factor = r.ReadDouble(); h.y_scale_factor = r.ReadDouble(); h.z_scale_factor = r.ReadDouble();
                h.x_offset = r.ReadDouble(); h.y_offset = r.ReadDouble(); h.z_offset = r.ReadDouble();
                h.max_x = r.ReadDouble(); h.min_x = r.ReadDouble();
                h.max_y = r.ReadDouble(); h.min_y = r.ReadDouble();
                h.max_z = r.ReadDouble(); h.min_z = r.ReadDouble();
                // LAS 1.4 adds a 64-bit point count at byte 247.
                if (h.version_major == 1 && h.version_minor >= 4 && h.header_size >= 255)
                {
                    r.BaseStream.Position = 247;
                    h.extended_number_of_point_records = r.ReadUInt64();
                }
                r.BaseStream.Position = h.offset_to_point_data;
                header = h;
                point = new laszip_point();
                reader = r;
                return 0;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return Fail(e.Message, r);
            }
        }

        private int Fail(string message, BinaryReader r)
        {
            r?.Dispose();
            error = message;
            return 1;
        }

        /// <summary>Reads the next point record into point; 0 on success, 1 past the end.</summary>
        public int laszip_read_point()
        {
            if (reader == null) return Fail("reader is not open", null);
            byte[] rec = reader.ReadBytes(header.point_data_record_length);
            if (rec.Length < header.point_data_record_length || rec.Length < 20) return Fail("no more points", null);
            var p = new laszip_point
            {
                X = BitConverter.ToInt32(rec, 0),
                Y = BitConverter.ToInt32(rec, 4),
                Z = BitConverter.ToInt32(rec, 8),
                intensity = BitConverter.ToUInt16(rec, 12),
            };
            int returnNumber, numberOfReturns;
            if (header.point_data_format >= 6)
            {
                // Formats 6 to 10: 4-bit return fields, classification in its own byte.
                returnNumber = rec[14] & 0x0F;
                numberOfReturns = rec[14] >> 4;
                p.classification = rec[16];
            }
            else
            {
                returnNumber = rec[14] & 0x07;
                numberOfReturns = (rec[14] >> 3) & 0x07;
                p.classification = (byte)(rec[15] & 0x1F);
            }
            p.extended_return_number = (byte)returnNumber;
            p.extended_number_of_returns = (byte)numberOfReturns;
            p.return_number = (byte)Math.Min(returnNumber, 7);
            p.number_of_returns_of_given_pulse = (byte)Math.Min(numberOfReturns, 7);
            point = p;
            return 0;
        }

        /// <summary>Writes the current point's scaled and offset x, y, z into coordinates.</summary>
        public int laszip_get_coordinates(double[] coordinates)
        {
            coordinates[0] = point.X * header.x_scale_factor + header.x_offset;
            coordinates[1] = point.Y * header.y_scale_factor + header.y_offset;
            coordinates[2] = point.Z * header.z_scale_factor + header.z_offset;
            return 0;
        }

        public int laszip_close_reader()
        {
            reader?.Dispose();
            reader = null;
            return 0;
        }
    }
}
