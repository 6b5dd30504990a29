/*
 * Converts one record between its bytes and a list of fields. Parse splits a tagged record at its
 * separators into fields, subfields and items, treating field 999 as raw bytes up to the final FS.
 * Binary records are instead cut into the fixed-size header items given by BinaryHeaders, plus a
 * trailing data item. Write rebuilds the bytes from the current fields; AutoFix uses it to make
 * the length field match the real length. GetImage takes format and size from binary header items,
 * or from tagged fields 6, 7 and 11.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Images;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;
using static GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.RecordTypeInfo;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records
{
    /// <summary>
    /// One record: its bytes and the fields read from them. A binary record (types 3 to 8) has one
    /// field per header item (numbers 1..n) and field 999 with the image data.
    /// </summary>
    public class TraditionalRecord
    {
        public int RecordType { get; set; }

        public List<TaggedField> Fields { get; set; } = new List<TaggedField>();

        public byte[] Data { get; set; }

        [XmlIgnore]
        public bool IsBinary => RecordTypeInfo.IsBinary(RecordType);

        /// <summary>The record's bytes as its fields give them now.</summary>
        public IEnumerable<byte> Write()
        {
            // A binary record is just its items' bytes joined in field-list order, with no tags or
            // separators.
            if (IsBinary) return Fields.SelectMany(f => f.Items).SelectMany(i => i.Data ?? new byte[0]).ToArray();
            var bytes = new List<byte>();
            foreach (var field in Fields)
            {
                // GS goes between fields, never before the first, so a record with no fields
                // writes only FS.
                if (bytes.Count > 0) bytes.Add(GS);
                // TagText keeps an odd tag such as "2.05" as it was read, while it still names
                // this field.
                bytes.AddRange(Encoding.ASCII.GetBytes(field.TagText() + ":"));
                for (var s = 0; s < field.SubFields.Count; s++)
                {
                    if (s > 0) bytes.Add(RS);
                    var items = field.SubFields[s].InformationItems;
                    for (var i = 0; i < items.Count; i++)
                    {
                        if (i > 0) bytes.Add(US);
                        bytes.AddRange(items[i].Data ?? new byte[0]);
                    }
                }
            }
            // A tagged record always ends in FS, which Parse requires.
            bytes.Add(FS);
            return bytes;
        }

        /// <summary>
        /// Reads Data into Fields (appending; the caller clears Fields first). A tagged record takes
        /// its RecordType from its first tag; a binary record needs RecordType set. Throws
        /// FormatException on bytes that are not a record.
        /// </summary>
        public void Parse()
        {
            // Null Data parses like an empty record. On the tagged path that fails the FS check.
            // IsBinary depends on RecordType being set before this call.
            var d = Data ?? new byte[0];
            if (IsBinary)
            {
                ParseBinary(d);
                return;
            }
            if (d.Length == 0 || d[d.Length - 1] != FS) throw new FormatException("The record does not end with FS.");
            var pos = 0;
            // Each pass reads one field; the loop stops before the final FS.
            while (pos < d.Length - 1)
            {
                if (!TagAt(d, pos, out var type, out var number, out var colon))
                    throw new FormatException($"No field tag at byte {pos} of the record.");
                // Only the first tag sets RecordType; each later field keeps the type from its own
                // tag, even when it differs.
                if (pos == 0) RecordType = type;
                // Field 999 runs to the final FS, so GS bytes inside image data do not split it.
                // Other fields end at the next GS, or at the FS when no GS follows.
                var end = number == 999 ? d.Length - 1 : Array.IndexOf(d, GS, colon, d.Length - 1 - colon);
                if (end < 0) end = d.Length - 1;
                var field = new TaggedField
                {
                    RecordType = type,
                    FieldNumber = number,
                    Tag = Encoding.ASCII.GetString(d, pos, colon - 1 - pos),
                };
                // The value starts just after the ':'. The tag text above is the bytes before it,
                // without the ':'.
                var value = d.Skip(colon).Take(end - colon).ToArray();
                if (number == 999)
                {
                    field.SubFields.Add(new SubField());
                    field.SubFields[0].InformationItems.Add(new BinaryInformationItem { Data = value, ParentFieldNumber = 999, TestTitle = field.Name });
                }
                else
                {
                    // Split keeps empty pieces, so an item, two USs and an item give three items
                    // with an empty middle one, and an empty value gives one subfield holding one
                    // empty item.
                    foreach (var sub in Split(value, RS))
                    {
                        field.SubFields.Add(new SubField
                        {
                            InformationItems = Split(sub, US).Select(b => new InformationItem { Data = b, ParentFieldNumber = number }).ToList(),
                        });
                    }
                }
                Fields.Add(field);
                // This steps past the GS; when end was the final FS, pos reaches the last byte and
                // the loop ends.
                pos = end + 1;
            }
        }

        private void ParseBinary(byte[] d)
        {
            var header = BinaryHeaders[RecordType];
            // For example, the type 4 header is 4+1+1+6+1+2+2+1 = 18 bytes. Fewer bytes throw, and
            // exactly 18 give an empty data item.
            if (d.Length < header.Sum(h => h.Size)) throw new FormatException($"The Type-{RecordType} record is shorter than its header.");
            var pos = 0;
            // The extra pass where n equals header.Length makes field 999 from whatever bytes
            // remain.
            for (var n = 0; n <= header.Length; n++)
            {
                var last = n == header.Length;
                var size = last ? d.Length - pos : header[n].Size;
                var field = new TaggedField { RecordType = RecordType, FieldNumber = last ? 999 : n + 1 };
                field.SubFields.Add(new SubField());
                field.SubFields[0].InformationItems.Add(new BinaryInformationItem
                {
                    Data = d.Skip(pos).Take(size).ToArray(),
                    ParentFieldNumber = field.FieldNumber,
                    NumberOfExpectedBytesMin = last ? 0 : (uint)size,
                    NumberOfExpectedBytesMax = last ? (uint?)null : (uint)size,
                    TestTitle = field.Name,
                });
                Fields.Add(field);
                pos += size;
            }
        }

        /// <summary>Sets the length field (x.001, or a binary record's LEN) to the record's real length.</summary>
        public void AutoFix()
        {
            var field = GetField(1);
            if (field == null) return;
            if (IsBinary)
            {
                var item = field.Items.First();
                // After this, Write counts a 4-byte LEN whatever size the item held. The real
                // length is then stored big-endian, so 300 bytes gives 00 00 01 2C.
                item.Data = new byte[4]; // so that the count below sees a 4-byte LEN
                item.Data = BigEndian((uint)Write().Count(), 4);
                return;
            }
            string length;
            // The loop repeats because the width of the length text changes the total. With "7" in
            // x.001 and 99 bytes, writing "99" makes 100 bytes, "100" makes 101, and "101" then
            // matches.
            while (field.Value != (length = Write().Count().ToString()))
            {
                field.SetText(length);
            }
        }

        public TaggedField GetField(int fieldNumber)
        {
            // This returns the first match only, so a duplicated field number hides the later
            // ones; it returns null when the field is absent.
            return Fields.FirstOrDefault(f => f.FieldNumber == fieldNumber);
        }

        /// <summary>The record's image (999 or binary data), or null when it holds none.</summary>
        public IImage GetImage()
        {
            // Only the first item of field 999 is used.
            var data = GetField(999)?.Items.FirstOrDefault()?.Data;
            if (data == null) return null;
            if (IsBinary)
            {
                var compression = BinaryNumber("GCA");
                // Type 8 ignores GCA: SRT 0 gives Raw, and any other or missing SRT gives Unknown.
                // Types 3 to 6 map GCA 0 to 6 through FormatOf, so 1 gives Wsq. Type 7 has no GCA,
                // so its field number is 0, no field 0 exists, and the format is Unknown.
                var format = RecordType == 8 ? (BinaryNumber("SRT") == 0 ? eImageFormat.Raw : eImageFormat.Unknown)
                    : compression == null ? eImageFormat.Unknown
                    : FormatOf(new[] { "0", "1", "2", "3", "4", "5", "6" }, compression.ToString());
                // HLL and VLL give the width and height; type 7 lacks both, so both are null.
                return new RecordImage(data, format, BinaryNumber("HLL"), BinaryNumber("VLL"));
            }
            // Tagged types outside TaggedImageTypes still return their 999 bytes, with an unknown
            // format and no size.
            if (!TaggedImageTypes.Contains(RecordType)) return new RecordImage(data, eImageFormat.Unknown, null, null);
            // Field 11 is trimmed and upper-cased, so " jpegb" gives Jpg. Non-numeric fields 6 or
            // 7 give null sizes.
            return new RecordImage(data,
                FormatOf(new[] { "NONE", "WSQ20", "JPEGB", "JPEGL", "JP2", "JP2L", "PNG" }, GetField(11)?.Value.Trim().ToUpperInvariant()),
                uint.TryParse(GetField(6)?.Value, out var w) ? w : (uint?)null,
                uint.TryParse(GetField(7)?.Value, out var h) ? h : (uint?)null);
        }

        /// <summary>A new empty field (one subfield, one empty item), placed in field-number order.</summary>
        public TaggedField AddField(int fieldNumber)
        {
            var field = new TaggedField { RecordType = RecordType, FieldNumber = fieldNumber };
            field.SetText(string.Empty);
            // The new field goes before the first higher number, so a duplicate number lands after
            // the existing fields with that number.
            var index = Fields.FindIndex(f => f.FieldNumber > fieldNumber);
            Fields.Insert(index < 0 ? Fields.Count : index, field);
            return field;
        }

        /// <summary>Codes in the order Raw, Wsq, Jpg (lossy), Jpg (lossless), Jp2, Jp2L, Png.</summary>
        private static eImageFormat FormatOf(string[] codes, string code)
        {
            // These positions line up with each code list, and both JPEG codes map to Jpg, so
            // "JPEGL" at index 3 gives Jpg.
            var formats = new[] { eImageFormat.Raw, eImageFormat.Wsq, eImageFormat.Jpg, eImageFormat.Jpg, eImageFormat.Jp2, eImageFormat.Jp2L, eImageFormat.Png };
            var index = Array.IndexOf(codes, code);
            return index < 0 ? eImageFormat.Unknown : formats[index];
        }

        private uint? BinaryNumber(string mnemonic)
        {
            var data = GetField(BinaryFieldNumber(RecordType, mnemonic))?.Items.FirstOrDefault()?.Data;
            // The whole item is read, so a 2-byte HLL of 01 F4 gives 500.
            return data == null ? (uint?)null : BigEndianValue(data, 0, data.Length);
        }

        internal static uint BigEndianValue(byte[] d, int pos, int size)
        {
            // Takes at most size bytes from pos, most significant first; beyond four bytes, the
            // earliest bytes are shifted out of the uint.
            return d.Skip(pos).Take(size).Aggregate(0u, (n, b) => n << 8 | b);
        }

        internal static byte[] BigEndian(uint value, int size)
        {
            // Writes the low size bytes of value, high byte first, so a value wider than size
            // loses its top bytes.
            return Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i)))).ToArray();
        }

        /// <summary>True when "T.NNN:" starts at pos; colon is the index just after the ':'.</summary>
        internal static bool TagAt(byte[] d, int pos, out int type, out int number, out int colon)
        {
            type = number = colon = 0;
            // The ':' must fall within 12 bytes of pos, which bounds the search for a tag.
            var end = Array.IndexOf(d, (byte)':', pos, Math.Min(12, d.Length - pos));
            if (end < 0) return false;
            var parts = Encoding.ASCII.GetString(d, pos, end - pos).Split('.');
            // colon is set even when the tag is rejected; callers use it only when the method
            // returns true.
            colon = end + 1;
            // The text must hold exactly one '.' with nonempty digits on both sides, so "1.001"
            // passes while "1.a" and "1.2.3" fail.
            return parts.Length == 2 && parts.All(p => p.Length > 0 && p.All(char.IsDigit))
                && int.TryParse(parts[0], out type) && int.TryParse(parts[1], out number);
        }

        private static IEnumerable<byte[]> Split(byte[] value, byte separator)
        {
            var start = 0;
            // Running the loop to value.Length emits the last piece, so n separators always give
            // n+1 pieces, empty ones included.
            for (var i = 0; i <= value.Length; i++)
            {
                if (i < value.Length && value[i] != separator) continue;
                yield return value.Skip(start).Take(i - start).ToArray();
                start = i + 1;
            }
        }
    }
}
